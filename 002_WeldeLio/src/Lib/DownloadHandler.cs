/*
 * Receives download notifications from the message router and passes them to the device service,
 * reporting failures back through the message writer. Registration happens in the constructor, so
 * the handler is live as soon as it is built. A created notification calls the service on the
 * delivering thread, while a completed notification is moved to a thread-pool thread. In both
 * cases a failure is logged, and an error message is written through the main-thread dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using ChromeHostManager;
using Utils;

namespace WeldeLio
{
    public class DownloadHandler : MessageHandler
    {
        private Dispatcher MainThreadDispatcher { get; }
        private IDeviceServicePerUser Service { get; }
        private MessageWriter Writer { get; }

        public DownloadHandler(Dispatcher mainThreadDispatcher, IDeviceServicePerUser service, MessageRouter messageRouter, MessageWriter writer)
        {
            this.MainThreadDispatcher = mainThreadDispatcher;
            this.Service = service;
            messageRouter.RegisterMessageHandler(Message.Types.DownloadCreatedV30, this.HandleMessage);
            messageRouter.RegisterMessageHandler(Message.Types.DownloadCompleteV1, this.HandleMessage);
            this.Writer = writer;
        }

        public override bool HandleMessage(DownloadCreatedV30Message message)
        {
            // When sensitive-information removal is on, only the file path length is logged; the
            // URL is logged in both branches.
            if (LogUtils.Logger.RemoveSensitiveInformation)
            {
                LogUtils.Log($"Download created. File path length: \"{message.FileSpec.Length}\", URL: \"{message.UrlSpec}\"");
            }
            else
            {
                LogUtils.Log($"Download created. File: \"{message.FileSpec}\", URL: \"{message.UrlSpec}\"");
            }

            try
            {
                // This runs synchronously on whatever thread delivered the message, so a slow
                // service call delays that thread.
                Service.BrowserDownloadCreated(message.UrlSpec, message.FileSpec);
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                // The error is written on the main thread via BeginInvoke rather than from here.
                // The handler still returns true afterwards, so a service failure is not reported
                // as an unhandled message.
                MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    const string description = "IBrDeviceServicePerUser.BrowserDownloadCreated call failed";
                    Writer.WriteMessage(new HelperErrorV1Message(ChragError.TrustDownloadFailed, description));
                }));
            }
            return true;
        }

        public override bool HandleMessage(DownloadCompleteV1Message message)
        {

            if (LogUtils.Logger.RemoveSensitiveInformation)
            {
                LogUtils.Log($"Download complete. File path length: \"{message.FileSpec.Length}\", URL: \"{message.UrlSpec}\"");
            }
            else
            {
                LogUtils.Log($"Download complete. File: \"{message.FileSpec}\", URL: \"{message.UrlSpec}\"");
            }

            // The completion call is queued and the method returns at once; the message object is
            // captured by the closure. Exceptions must be caught inside the work item, because an
            // unhandled exception on a pool thread terminates the process.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Service.BrowserDownloadComplete(message.UrlSpec, message.FileSpec);
                }
                catch (Exception e)
                {
                    LogUtils.LogException(e);
                    MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        const string description = "IBrDeviceServicePerUser.BrowserDownloadComplete call failed";
                        Writer.WriteMessage(new HelperErrorV1Message(ChragError.TrustDownloadFailed, description));
                    }));
                }
            });
            return true;
        }
    }
}
