using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace BrariNor
{
    using ValneMex;

    /// <summary>
    /// The menu of the floating button. Trust file and hide are handed to the button (TrustFileClick, HideClick);
    /// the other entries open their page here.
    /// </summary>
    internal partial class MenuPopup : Popup
    {
        public event EventHandler TrustFileClick;
        public event EventHandler HideClick;

        public MenuPopupModel Model { get; } = new MenuPopupModel();

        public MenuPopup()
        {
            InitializeComponent();
            this.DataContext = this.Model;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            this.Model.RefreshLicenseAndCloudRegistrationState();
        }

        private async void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            DeviceService.ReportSecureViewButtonInteraction(Interaction.MenuLearnMoreClick);
            this.IsOpen = false;
            await Utils.CheckAndOpenURL(InternalStrings.OnlineHelpURL);
        }

        private void TrustFile_Click(object sender, RoutedEventArgs e)
        {
            DeviceService.ReportSecureViewButtonInteraction(Interaction.MenuRemoveProtectionClick);
            this.IsOpen = false;
            TrustFileClick?.Invoke(this, EventArgs.Empty);
        }

        private async void Renew_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Renew license button clicked");
            this.IsOpen = false;
            if (this.Model.ActivateInsteadOfRenew)
                Utils.OpenDesktopConsole();
            else
                await Utils.CheckAndOpenURL(InternalStrings.LicenseBuyURL);
        }

        private async void CloudRegistration_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Cloud registration button clicked");
            this.IsOpen = false;
            await Utils.CheckAndOpenURI(this.Model.CloudRegistrationUri);
        }

        private void Dashboard_Click(object sender, RoutedEventArgs e)
        {
            DeviceService.ReportSecureViewButtonInteraction(Interaction.MenuDashboardClick);
            this.IsOpen = false;
            Utils.OpenDesktopConsole();
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            DeviceService.ReportSecureViewButtonInteraction(Interaction.MenuHideClick);
            this.IsOpen = false;
            HideClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
