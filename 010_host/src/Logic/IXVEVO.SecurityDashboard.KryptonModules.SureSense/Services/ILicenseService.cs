/*
 * Lists license actions: a synchronous state refresh, three asynchronous user actions, and a check
 * for the expiry-notification window.
 */
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.License
{
    public interface ILicenseService
    {
        void RefreshState();
        Task Renew();
        Task EnterKey();
        Task Downgrade();
        bool InExpiringToastNotificationPeriod();
    }
}
