using System;
using System.Collections.Generic;
using BrariNor;
using Xunit;
using Res = BrariNor.Properties.Resources;

namespace Program.Tests.P004_BrariNor
{
    using Utils = ValneMex.Utils; // the test project also references 006's namespace Utils

    public class P004LicenceAndMenuTests
    {
        private static Utils.LicenseUIState UiState(bool valid, int days, bool canRenew, bool reminders, bool noTenant) =>
            new Utils.LicenseUIState(valid, false, days, 14, canRenew, reminders, reminders, false, noTenant);

        // Utils counts the grace period as expiring too (days under the threshold): grace comes first.
        [Theory]
        [InlineData(true, false, false, LicenseStates.Healthy)]
        [InlineData(true, true, false, LicenseStates.ExpiringSoon)]
        [InlineData(true, true, true, LicenseStates.InGracePeriod)]
        [InlineData(false, false, false, LicenseStates.Expired)]
        public void LicenceStateFollowsValidityExpiryAndGrace(bool valid, bool expiring, bool grace, LicenseStates expected)
        {
            Assert.Equal(expected, LicenseExpiryChecker.GetLicenseState(UiState(valid, 0, true, true, false), expiring, grace));
        }

        // Columns: state, days until expiry (grace is 14 days), can renew, reminders on, no tenant ->
        // renew panel, its text (format argument), renew button, activate instead of renew.
        [Theory]
        [InlineData(LicenseStates.ExpiringSoon, 5, true, true, false, true, "LicenseExpiring_Text_Fmt", true, false)]
        [InlineData(LicenseStates.ExpiringSoon, 1, false, true, false, true, "LicenseExpiring_Text_1Day", false, false)]
        [InlineData(LicenseStates.ExpiringSoon, 5, true, false, false, false, null, false, false)]
        [InlineData(LicenseStates.InGracePeriod, -3, true, true, true, true, "LicenseExpired_GracePeriod_Text_Fmt", true, true)]
        [InlineData(LicenseStates.InGracePeriod, -14, true, true, false, true, "LicenseExpired_GracePeriod_Text_0Day", true, false)]
        [InlineData(LicenseStates.Expired, -30, true, true, false, false, null, false, false)]
        [InlineData(LicenseStates.Healthy, 200, true, true, false, false, null, false, false)]
        public void MenuShowsTheRenewPanelOnlyForRemindedExpiryOrGrace(LicenseStates state, int days, bool canRenew, bool reminders, bool noTenant,
            bool panel, string textKey, bool button, bool activate)
        {
            var model = new MenuPopupModel();
            model.Update(state, UiState(true, days, canRenew, reminders, noTenant), null);
            Assert.Equal(panel, model.ShowLicenseRenewPanel);
            if (textKey != null)
                Assert.Equal(string.Format(Res.ResourceManager.GetString(textKey), days > 0 ? days : 14 + days), model.LicenseExpiryText);
            Assert.Equal(button, model.ShowRenewButton);
            Assert.Equal(activate ? Res.MenuPopupRenewLicenseButton : Res.LicenseExpiry_Button_Renew, model.RenewButtonText);
            Assert.False(model.ShowCloudRegistrationPanel);
        }

        // The button changes its image on these two notifications; the cloud panel follows the tenant affiliation URL.
        [Fact]
        public void MenuNotifiesTheButtonAndShowsCloudRegistration()
        {
            var model = new MenuPopupModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            model.Update(LicenseStates.InGracePeriod, UiState(true, -1, true, true, false), new Uri("https://tenant.example/register"));
            Assert.Contains(nameof(MenuPopupModel.LicenseState), changed);
            Assert.Contains(nameof(MenuPopupModel.ShowLicenseRenewPanel), changed);
            Assert.True(model.ShowCloudRegistrationPanel);
        }
    }
}
