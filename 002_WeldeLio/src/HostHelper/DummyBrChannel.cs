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
            jsonResponse = "";
        }

        public void HandleBrowserExtensionNotification(string jsonEvent)
        {
            // noop
        }
    }
}
