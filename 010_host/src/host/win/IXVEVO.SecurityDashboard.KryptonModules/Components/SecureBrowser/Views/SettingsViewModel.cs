/*
 * Settings screen for the browser module. While active, it is subscribed to the shared service's
 * OnSettingChanged event and runs the handler once on activation. Its button action logs the click
 * and asks the service to open the browser.
 */
using ValneMex;
using Stylet;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser.Views
{
    public class SettingsViewModel : Screen
    {
        private readonly ISecureBrowserService mService;

        public SettingsViewModel(ISecureBrowserService service)
        {
            mService = service;
        }

        protected override void OnActivate()
        {
            mService.OnSettingChanged += OnSettingChanged;

            // Runs the handler immediately so the screen reflects the current state without
            // waiting for an event.
            OnSettingChanged(null, null);
        }
        protected override void OnDeactivate()
        {
            // Unsubscribing releases the shared service's reference to this screen.
            mService.OnSettingChanged -= OnSettingChanged;
        }

        private void OnSettingChanged(object? sender, EventArgs? args)
        {

        }

        public void OpenSecureBrowser()
        {
            Log.Event("Open Secure Browser button clicked");
            mService.OpenSecureBrowser();
        }
    }
}
