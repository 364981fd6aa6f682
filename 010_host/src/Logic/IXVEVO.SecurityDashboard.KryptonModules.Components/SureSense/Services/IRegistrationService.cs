/*
 * Declares a single asynchronous registration operation for callers to await.
 */
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration
{
    public interface IRegistrationService
    {
        Task Register();
    }
}
