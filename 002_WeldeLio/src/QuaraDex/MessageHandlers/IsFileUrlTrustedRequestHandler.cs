/*
 * Answers IsFileURLTrustedRequestV1 messages. The requested spec is parsed as a file URI, checked
 * with the per-user device service, and the result is written back as an
 * IsFileUrlTrustedResponseV1Message with the request's id and original spec. Parse or service
 * failures become "not trusted" rather than an error.
 */
namespace WeldeLio
{
    using System;
    using System.Runtime.InteropServices;
    using Utils;

    public class IsFileUrlTrustedRequestHandler : MessageHandler
    {
        private IDeviceServicePerUser Service { get; }
        private MessageWriter Writer { get; }

        public IsFileUrlTrustedRequestHandler(IDeviceServicePerUser service, MessageRouter router, MessageWriter writer)
        {
            this.Service = service;
            this.Writer = writer;

            router.RegisterMessageHandler(Message.Types.IsFileURLTrustedRequestV1, this.HandleMessage);
        }

        /// <summary>
        /// Returns None for text that is not a URI and for URIs whose scheme is not file, such as
        /// an http URL; both cases are logged through the same catch.
        /// </summary>
        private static Optional<Uri> ParseFileUrl(string spec)
        {
            try
            {
                Uri fileUrl = new Uri(spec);
                if (!fileUrl.IsFile)
                {
                    throw new UriFormatException(string.Format("not a file URL: {0}", spec));
                }

                return fileUrl;
            }
            catch (UriFormatException e)
            {
                LogUtils.LogException(e);
                return Optional<Uri>.None();
            }
        }

        private static bool parseBool(int value)
        {
            // The service reports trust as an int, and only exactly 1 counts as trusted, so 0 or
            // any other value gives false.
            return value == 1;
        }

        private bool IsFileUrlTrusted(Uri fileUrl)
        {
            try
            {
                // The service gets the Uri's string form, while the response echoes the spec
                // exactly as the request sent it.
                string urlSpec = fileUrl.ToString();
                int isTrusted = 0;
                this.Service.IsFileURLTrusted(urlSpec, out isTrusted);
                return parseBool(isTrusted);
            }
            catch (COMException e)
            {
                LogUtils.LogException(e);
                return false;
            }
        }

        private void SendResponse(string fileUrlSpec, bool isTrusted, int requestId)
        {
            var response = new IsFileUrlTrustedResponseV1Message(requestId, fileUrlSpec, isTrusted);
            this.Writer.WriteMessage(response);
        }

        public override bool HandleMessage(IsFileUrlTrustedRequestV1Message message)
        {
            bool isTrusted = ParseFileUrl(message.FileUrlSpec)
                .Map((url) => this.IsFileUrlTrusted(url))
                .GetValueOr(false);

            LogUtils.Log(String.Format("fileUrl: {0} isTrusted: {1}", message.FileUrlSpec, isTrusted));

            SendResponse(message.FileUrlSpec, isTrusted, message.Id);
            // Always returns true, because a response is sent even for unparsable or untrusted
            // URLs.
            return true;
        }
    }
}
