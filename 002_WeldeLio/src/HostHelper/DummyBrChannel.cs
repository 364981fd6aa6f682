/*
 * Stands in for the host channel when ole32 cannot be bound. Launch and notification calls do
 * nothing, and every request throws a COMException, as if the host had returned no response.
 */
using Utils;

namespace WeldeLio
{
    public class DummyBrChannel : IBrChannel
    {
        public void LaunchSecureBrowserFromHostSvr(string url)
        {
            // noop
        }

        public void HandleBrowserExtensionRequest(string jsonRequest, out string jsonResponse)
        {
            throw new System.Runtime.InteropServices.COMException("IBralaraChannel.HandlePhishingRequest call returned no response");
        }

        public void HandleBrowserExtensionNotification(string jsonEvent)
        {
            // noop
        }
    }
}
