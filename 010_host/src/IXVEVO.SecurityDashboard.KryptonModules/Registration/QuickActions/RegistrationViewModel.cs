using ValneMex;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration.QuickActions
{
    /// <summary>
    /// View Model for the registration quick action
    /// </summary>
    internal class RegistrationViewModel : Screen
    {
        private readonly IRegistrationService mRegistrationService;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="registrationService">Registration service</param>
        public RegistrationViewModel(IRegistrationService registrationService)
        {
            // RegistrationService creates one of these each time it shows the notification,
            // passing itself in.
            mRegistrationService = registrationService;
        }

        /// <summary>
        /// Register button clicked
        /// </summary>
        public void Register()
        {
            // The task is discarded, so any exception from Register is not observed here.
            Log.Event($"Register button clicked");
            // Don't await as we don't want to block the UI while we wait for registration to complete.
            // RegistrationService will update the UI as necessary
            _ = mRegistrationService.Register();
        }
    }
}
