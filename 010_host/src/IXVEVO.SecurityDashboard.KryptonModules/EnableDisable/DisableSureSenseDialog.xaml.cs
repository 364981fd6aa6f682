/*
 * Same as the other disable dialog, but with this feature's resource title and confirmation text
 * set after the base constructor loads the layout.
 */
namespace IXVEVO.SecurityDashboard.KryptonModules.EnableDisable
{
    public class DisableSureSenseDialog : DisableDialog
    {
        public DisableSureSenseDialog(bool requireReason) : base(ValneMex.Properties.Resources.DisplayName_SureSense, requireReason)
        {
            DisableMsg.Text = ValneMex.Properties.Resources.DisableSureSenseConfirmMsg;
        }
    }
}
