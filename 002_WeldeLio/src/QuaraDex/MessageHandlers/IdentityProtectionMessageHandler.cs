/*
 * Connects identity-protection messages received by this process with the browser extension
 * assistant, reached through IBrChannel. The constructor registers this handler for nine message
 * types, keeps a current copy of the config, and hooks heartbeats and the pipe's input closing.
 * Requests are sent over the channel and their replies turned into response messages written
 * through the MessageWriter; notifications are sent without reading a reply. Screenshot analysis
 * runs on a worker thread and posts its result back to the main dispatcher. Heartbeats and pipe
 * closing send running or exited status notifications only when the feature is judged enabled.
 */
namespace WeldeLio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Utils;

    public sealed class IdentityProtectionMessageHandler : MessageHandler, IDisposable
    {
        private IBrowserInfo BrowserInfo { get; }

        private IBrChannel Channel { get; }

        /// <summary>
        /// Replaced whenever configReader raises OnConfigUpdated; SendStatusUpdate reads the
        /// per-browser enabled flags and SureClickStatus from it.
        /// </summary>
        private IConfig config;

        private IConfigObserverLib ConfigObsLib { get; }

        private MessageWriter Writer { get; }

        private Dispatcher MainThreadDispatcher { get; }

        /// <summary>
        /// Separate worker thread for screenshot analysis requests, to avoid blocking main thread
        /// for time-consuming work.
        /// </summary>
        private DispatcherThread WebSiteScreenshotAnalysisWorker { get; }

        /// <summary>
        /// Null until an IdentityProtectionRunningV24 message arrives, then holds that message's
        /// Enabled value; SendStatusUpdate treats null as disabled and logs an error.
        /// </summary>
        private bool? extensionReportedRunning = null;


        public IdentityProtectionMessageHandler(
            IBrowserInfo browserInfo,
            IBrChannel channel,
            IConfigObserverLib configObsLib,
            IConfigReader configReader,
            MessageRouter messageRouter,
            MessageWriter writer,
            IMessagePipe pipe,
            Dispatcher mainThreadDispatcher)
        {
            this.BrowserInfo = browserInfo;
            this.Channel = channel;
            this.ConfigObsLib = configObsLib;
            this.Writer = writer;
            this.MainThreadDispatcher = mainThreadDispatcher;

            // Created here and disposed in Dispose; every screenshot analysis request is queued
            // onto this thread.
            this.WebSiteScreenshotAnalysisWorker = new DispatcherThread("WebSiteScreenshotAnalyisWorker");

            // The subscription keeps config current after construction, and the assignment right
            // after it supplies the value used until the first update arrives.
            configReader.OnConfigUpdated += (newConfig) =>
            {
                this.config = newConfig;
                return;
            };
            this.config = configReader.Config;

            // Extension message handlers
            messageRouter.RegisterMessageHandler(Message.Types.IdentityProtectionRunningV24, this.HandleMessage);

            // IP notification handlers
            messageRouter.RegisterMessageHandler(Message.Types.PhishingHostStatusChangeV22, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.PhishingCategoryRequestV22, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.AnalyseWebsiteScreenshotRequestV31, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.PreparePhishingReportV32, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.PreparePhishingReportV28, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.PreparePhishingReportV22, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.AddPhishingReportActionV22, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.SendPhishingReportV22, this.HandleMessage);

            // Helper message handlers
            messageRouter.RegisterMessageHandler(Message.Types.HeartbeatV10, message => OnHelperRunning());

            // Pipe event handlers
            pipe.OnInputClosed += () =>
            {
                // The pipe's input closing is treated as the helper exiting, which may send
                // HelperExitedV22 to the assistant through SendStatusUpdate.
                OnHelperExited();
            };
        }

        public override bool HandleMessage(IdentityProtectionRunningV24Message message)
        {
            // Only the latest report counts; SendStatusUpdate uses it when the negotiated protocol
            // supports IdentityProtectionRunningV24.
            this.extensionReportedRunning = message.Enabled;
            return true;
        }

        public override bool HandleMessage(PhishingHostStatusChangeV22Message message)
        {
            // When the whitelist property has no value, nothing is written and false is returned,
            // so an unknown list is never replaced by just the message's hosts.
            var currentWhitelistOpt = this.ConfigObsLib.GetStringListProperty("Phishing.Extension.Universal.UserWhitelist");
            if (!currentWhitelistOpt.HasValue)
            {
                return false;
            }

            // Using sets removes duplicate hostnames. For example, whitelist {a, b} with message
            // hosts {b, c} becomes {a, b, c} when AllowInput is true and {a} when it is false.
            var newWhitelist = new HashSet<string>(currentWhitelistOpt.Value);
            var messageHostnamesSet = new HashSet<string>(message.Hostnames);

            if (message.AllowInput)
            {
                newWhitelist.UnionWith(messageHostnamesSet);
            }
            else
            {
                newWhitelist.ExceptWith(messageHostnamesSet);
            }
            // The whole list is written back in HashSet order, so entries may be stored in a
            // different order than before.
            this.ConfigObsLib.SetStringListProperty("Phishing.Extension.Universal.UserWhitelist", newWhitelist.ToArray());
            return true;
        }

        public override bool HandleMessage(PhishingCategoryRequestV22Message request)
        {
            int messageId = request.Id; // Used for Failure response
            try
            {
                string beaResponse;
                // The channel call is synchronous and fills beaResponse before returning; a
                // COMException from it goes to the outer catch.
                this.Channel.HandleBrowserExtensionRequest(request.EncodeBEAMessage(this.BrowserInfo.Browser).ToString(), out beaResponse);
                try
                {
                    // JToken.Parse throws JsonException on malformed text. The response
                    // constructor throws ArgumentException when the reply's "type" differs from
                    // the expected one, and it takes the id from the request rather than from the
                    // reply.
                    var response = new PhishingCategoryResponseV22Message(request, JToken.Parse(beaResponse));
                    this.Writer.WriteMessage(response);
                    return true;
                }
                catch (Exception e) when (e is ArgumentException || e is JsonException)
                {
                    LogUtils.LogError("Failed to parse BrowserExtensionAssistant QueryUrlCategory response", e);
                    // On a parse or type failure, the requester still gets a response with the
                    // same id and category Unknown, and false is returned.
                    this.Writer.WriteMessage(new PhishingCategoryResponseV22Message(messageId, PhishingCategoryResponseV22Message.IPPageCategory.Unknown));
                    return false;
                }
            }
            catch (COMException e)
            {
                LogUtils.LogError($"Call to IBralaraChannel to determine phishing category failed with error code {e.ErrorCode}");
                // A channel failure gets the same Unknown response; only the return value tells
                // the caller it failed.
                this.Writer.WriteMessage(new PhishingCategoryResponseV22Message(messageId, PhishingCategoryResponseV22Message.IPPageCategory.Unknown));
                return false;
            }
        }
        /// <summary>
        /// Shared path for one-way notifications: encodes the message for the current browser,
        /// hands it to the channel and reads no reply. It returns false only when the channel
        /// throws COMException.
        /// </summary>
        private bool SendNotificationToBrowserExtensionAssistant(IPNotificationMessage notification)
        {
            try
            {
                this.Channel.HandleBrowserExtensionNotification(notification.EncodeBEAMessage(this.BrowserInfo.Browser).ToString());
                return true;
            }
            catch (COMException e)
            {
                LogUtils.LogError($"Call to IBralaraChannel to send a message to BrowserExtensionAssistant failed with error code {e.ErrorCode}");
                return false;
            }
        }

        /// <summary>
        /// The three report-preparation versions share one forwarding path; each message's own
        /// EncodeBEAMessage decides the JSON that is sent.
        /// </summary>
        public override bool HandleMessage(PreparePhishingReportV22Message message)
        {
            return SendNotificationToBrowserExtensionAssistant(message);
        }

        public override bool HandleMessage(PreparePhishingReportV28Message message)
        {
            return SendNotificationToBrowserExtensionAssistant(message);
        }

        public override bool HandleMessage(PreparePhishingReportV32Message message)
        {
            return SendNotificationToBrowserExtensionAssistant(message);
        }

        public override bool HandleMessage(AddPhishingReportActionV22Message message)
        {
            return SendNotificationToBrowserExtensionAssistant(message);
        }

        public override bool HandleMessage(SendPhishingReportV22Message message)
        {
            return SendNotificationToBrowserExtensionAssistant(message);
        }
        public override bool HandleMessage(AnalyseWebsiteScreenshotRequestV31Message request)
        {
            // Returns true as soon as the work is queued, before any reply exists; the response is
            // written later from the main dispatcher.
            this.WebSiteScreenshotAnalysisWorker.RunOnThread(() =>
            {
                int messageId = request.Id; // Used for Failure response
                try
                {
                    string beaResponse;
                    this.Channel.HandleBrowserExtensionRequest(request.EncodeBEAMessage(this.BrowserInfo.Browser).ToString(), out beaResponse);
                    // Parsing and writing are posted to the main thread, so in this path the
                    // writer is called from the main dispatcher and not from the worker.
                    this.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            var response = new AnalyseWebsiteScreenshotResponseV31Message(request, JToken.Parse(beaResponse));
                            this.Writer.WriteMessage(response);
                        }
                        catch (Exception e) when (e is ArgumentException || e is JsonException)
                        {
                            LogUtils.LogError("Failed to parse BrowserExtensionAssistant AnalyseWebsiteScreenshot response", e);
                            // A failed parse still answers with the request's id, a Failure
                            // result, the original URL and an empty logo array.
                            this.Writer.WriteMessage(
                            new AnalyseWebsiteScreenshotResponseV31Message(
                                    messageId,
                                    AnalyseWebsiteScreenshotResponseV31Message.AnalysisResult.Failure,
                                    request.Url, new BrandLogo[0]));
                        }
                    }));
                }
                catch (COMException e)
                {
                    // A channel error is also logged and answered on the main thread, with the
                    // same Failure response.
                    this.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        LogUtils.LogError($"Call to IBralaraChannel to analyse screenshot failed with error code {e.ErrorCode}");
                        this.Writer.WriteMessage(
                            new AnalyseWebsiteScreenshotResponseV31Message(
                                messageId,
                                AnalyseWebsiteScreenshotResponseV31Message.AnalysisResult.Failure,
                                request.Url, new BrandLogo[0]));
                    }));
                }
            });
            return true;
        }

        /// <summary>
        /// Decides whether the feature is on and, only if it is, forwards the status notification.
        /// It returns true when nothing needs sending, and false when config is unknown or the send
        /// fails.
        /// </summary>
        private bool SendStatusUpdate(IPNotificationMessage notification)
        {
            bool isFeatureEnabled = false;

            // When the negotiated version supports IdentityProtectionRunningV24, the extension's
            // last report decides; a missing report is logged and counts as disabled, so nothing
            // is sent.
            if (Protocol.IsMessageTypeSupported(Message.Types.IdentityProtectionRunningV24, this.Writer.NegotiatedVersion))
            {
                isFeatureEnabled = extensionReportedRunning ?? false;
                if (!extensionReportedRunning.HasValue)
                {
                    LogUtils.LogError("SendStatusUpdate: Extension hasn't reported if Identity Protection is running");
                }
            }
            else
            {
                // Otherwise, the flags for the current browser are taken from IsEnabledV22; a
                // browser not listed in the switch gives None, which leads to the error return
                // below.
                var isEnabledFlags = this.config.IsEnabledV22.FlatMap(data =>
                {
                    switch (this.BrowserInfo.Browser)
                    {
                        case ExtensionUtils.Browser.CHROME: return data.Chrome;
                        case ExtensionUtils.Browser.FIREFOX: return data.Firefox;
                        case ExtensionUtils.Browser.EDGE_CHROMIUM: return data.EdgeChromium;

                        case ExtensionUtils.Browser.SECURE_BROWSER: return data.SecureBrowser;
                    }

                    return Optional<IsEnabledDataV22.EnabledFlags>.None();
                });

                // Both the browser flags and SureClickStatus must be known; if either is missing,
                // the method returns false without sending.
                if (!isEnabledFlags.HasValue || !this.config.SureClickStatus.HasValue)
                {
                    LogUtils.LogError("SendStatusUpdate: Failed to determine whether Identity Protection is enabled");
                    return false;
                }

                // All three conditions must hold: the negotiated version supports
                // HelperRunningV22, the browser's flags include iP, and SureClickStatus equals
                // Enabled.
                isFeatureEnabled = Protocol.IsMessageTypeSupported(Message.Types.HelperRunningV22, this.Writer.NegotiatedVersion) &&
                    isEnabledFlags.Value.HasFlag(IsEnabledDataV22.EnabledFlags.iP) &&
                    this.config.SureClickStatus.Value == ConfigChangedV11Message.SureClickStatuses.Enabled;
            }

            // Short-circuit: when the feature is disabled, the notification is skipped and true is
            // returned.
            return !isFeatureEnabled || this.SendNotificationToBrowserExtensionAssistant(notification);
        }

        private bool OnHelperRunning()
        {
            // Runs on each HeartbeatV10, so while the feature is enabled the running status is
            // sent again at every heartbeat.
            return this.SendStatusUpdate(new HelperRunningV22Message());
        }

        private bool OnHelperExited()
        {
            return this.SendStatusUpdate(new HelperExitedV22Message());
        }
        public void Dispose()
        {
            try
            {
                // Stops the screenshot worker; any exception from disposing it is swallowed.
                this.WebSiteScreenshotAnalysisWorker.Dispose();
            }
            catch (Exception)
            {
                // We're only calling this on exit, no exception needs handling
                return;
            }
        }
    }
}
