/*
 * Names two activation request kinds for COM, numbered 1 and 2, and gives each a second alias
 * name.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("9894EB1E-3152-494C-93C8-051F46BC3388")]
    public enum ActivationRequestType
    {
        ActivateIfNotInFactory = 1,
        ActivateIfApplicationsInstalled,
        /// <summary>
        /// Each alias has the same value as an earlier member, so converting 1 or 2 back to text
        /// may give either spelling.
        /// </summary>
        LiveActivationCheck = ActivateIfNotInFactory,
        LiveActivationApplicationCheck = ActivateIfApplicationsInstalled
    }
}
