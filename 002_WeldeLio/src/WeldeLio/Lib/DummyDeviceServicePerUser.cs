/*
 * No-op implementation of the device service interface, which DeviceServicePerUser.Load returns
 * when the native DLL or its entry point is missing. Download notifications and secure-browser
 * launches are ignored, and every query reports 0 through its out parameter, including
 * IsFileURLTrusted.
 */
namespace WeldeLio
{
    public class DummyDeviceServicePerUser : IDeviceServicePerUser
    {
        public void BrowserDownloadCreated(string url, string file)
        {
        }

        public void BrowserDownloadComplete(string url, string file)
        {
        }

        public void GetIsEnterpriseProduct(out int value)
        {
            value = 0;
        }

        public void GetIsProTrialProduct(out int value)
        {
            value = 0;
        }

        public void GetIsProKodiakProduct(out int value)
        {
            value = 0;
        }

        public void GetIsProDaasProduct(out int value)
        {
            value = 0;
        }

        public void GetIsHPConsumerMachine(out int value)
        {
            value = 0;
        }

        public void IsFileURLTrusted(string fileUrlSpec, out int isTrusted)
        {
            isTrusted = 0;
        }

        public void LaunchSecureBrowser(string url)
        {
        }
    }
}
