/*
 * Offers one asynchronous action that opens a secure browser, plus a settings-change event.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser
{
    public interface ISecureBrowserService
    {
        event EventHandler OnSettingChanged;

        Task OpenSecureBrowser();
    }
}
