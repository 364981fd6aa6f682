/*
 * Presents management connection, tenant, policy and license details as read-only properties,
 * mostly strings for display. Two asynchronous actions update the policy and renew the license,
 * and three events report controller, policy-progress and license changes. Policy update progress
 * also has its own ProcessState value and message.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement
{
    public interface ISecurityManagementService
    {
        event EventHandler OnControllerChanged;
        event EventHandler OnPolicyUpdateProgress;
        event EventHandler OnLicenseChanged;

        string Status { get; }
        string StatusDetail { get; }
        string ServerURL { get; }
        bool ConnectionSecure { get; }
        string GroupName { get; }
        string RegistrationCode { get; }

        string TenantName { get; }
        string TenantId { get; }

        string PolicyName { get; }
        string PolicyLastUpdate { get; }
        string PolicyLastCheck { get; }
        string PolicyNextCheck { get; }
        bool PolicyVisible { get; }
        bool PolicyCanUpdate { get; }
        ProcessState PolicyUpdateState { get; }
        string PolicyUpdateMsg { get; }

        string LicenseStatus { get; }
        string LicenseType { get; }
        string LicenseRemaining { get; }
        bool LicenseVisible { get; }
        bool LicenseShowRenewButton { get; }

        Task UpdatePolicy();
        Task RenewLicense();
    }

    /// <summary>
    /// Four-state progress of a long operation. None is the zero value, so a ProcessState that was
    /// never assigned reads as None.
    /// </summary>
    public enum ProcessState
    {
        None,
        InProgress,
        Succeeded,
        Failed,
    }
}
