/*
 * Answers requests for the set of enabled protection features, either right away or after the
 * configuration changes. EnabledFeatures reads the link, file-URL and PDF flags from config,
 * treats missing values as off, and always reports downloads as protected. The handler keeps the
 * current features together with a change flag. Assigning the features raises the flag, queued
 * requests are answered only while the flag is set, and answering them clears both the queue and
 * the flag. Config updates arrive through the reader's OnEnabledFeaturesUpdated event and trigger
 * a pass over the queue.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using ChromeHostManager;
using ConfigNamespace;
using Utils;

namespace WeldeLio
{
    internal struct EnabledFeatures
    {
        public bool ProtectLinks, ProtectFileURLs, ProtectPDFs;
        public bool ProtectDownloads;

        public static EnabledFeatures Read(IConfig config)
        {
            var features = new EnabledFeatures();
            features.ProtectLinks = config.ProtectLinks.GetValueOr(false);
            features.ProtectFileURLs = config.ProtectFileURLs.GetValueOr(false);
            features.ProtectPDFs = config.ProtectPDFs.GetValueOr(false);

            // Downloads are always protected; the download setting in the config is ignored
            features.ProtectDownloads = true;

            return features;
        }


    }

    public class EnabledFeaturesRequestHandler : MessageHandler
    {
        private MessageWriter Writer { get; }
        private EnabledFeatures enabledFeatures;

        /// <summary>
        /// Every assignment marks the features as changed, even one with identical values; that
        /// flag is what releases deferred requests.
        /// </summary>
        private EnabledFeatures EnabledFeatures
        {
            get => enabledFeatures;
            set
            {
                enabledFeatures = value;
                EnabledFeaturesDidChange = true;
            }
        }
        private bool EnabledFeaturesDidChange { get; set; }
        private List<int> OutstandingRequests { get; set; }

        public EnabledFeaturesRequestHandler(IConfigReader configReader, MessageRouter router, MessageWriter writer)
        {
            this.Writer = writer;
            OutstandingRequests = new List<int>();
            configReader.OnEnabledFeaturesUpdated += OnEnabledFeaturesUpdated;
            router.RegisterMessageHandler(Message.Types.EnabledFeaturesRequestV2, this.HandleMessage);
            EnabledFeatures = EnabledFeatures.Read(configReader.Config);
            // The initial read went through the setter and raised the change flag. Resetting it
            // keeps queued requests waiting until a real config update arrives.
            EnabledFeaturesDidChange = false;
        }

        private void OnEnabledFeaturesUpdated(IConfig config)
        { 
            EnabledFeatures = EnabledFeatures.Read(config);
            HandleOutstandingRequests();
        }

        private void SendResponse(int requestId)
        {
            // Nothing is sent before the handshake. A queued id processed in that state is still
            // removed from the queue, so it never gets a response.
            if (Writer.Handshaken)
            {
                var message = new EnabledFeaturesResponseV2(requestId,
                    EnabledFeatures.ProtectLinks,
                    EnabledFeatures.ProtectFileURLs,
                    EnabledFeatures.ProtectPDFs,
                    EnabledFeatures.ProtectDownloads);
                Writer.WriteMessage(message);
            }
        }

        private void HandleOutstandingRequests()
        { 
            if (!EnabledFeaturesDidChange)
            {
                return;
            }

            if (OutstandingRequests.Count == 0)
            {
                return;
            }
            foreach (int requestId in OutstandingRequests)
            {
                SendResponse(requestId);
            }
            OutstandingRequests = new List<int>(); // clear
            EnabledFeaturesDidChange = false;
        }


        public override bool HandleMessage(EnabledFeaturesRequestV2 message)
        {
            // A message type unsupported by the negotiated protocol version is refused with false
            // before anything is sent or queued.
            if (!Protocol.IsMessageTypeSupported(message.MessageType, this.Writer.NegotiatedVersion))
            {
                LogUtils.LogWarning($"Message with type: {message.MessageType} is not supported by protocol version: {this.Writer.NegotiatedVersion}");
                return false;
            }

            int requestId = message.Id;

            if (message.RespondImmediately)
            {
                SendResponse(requestId);
            }
            else
            {
                OutstandingRequests.Add(requestId);
            }

            HandleOutstandingRequests();
            return true;
        }

    }
}
