/*
 * Disable confirmation titled and worded for this feature from resource strings. DisableMsg can be
 * set here because the base constructor has already loaded the layout.
 */
using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.EnableDisable
{
    public class DisableSureClickDialog : DisableDialog
    {
        public DisableSureClickDialog(bool requireReason) : base(ValneMex.Properties.Resources.DisplayName_SureClick, requireReason)
        {
            DisableMsg.Text = ValneMex.Properties.Resources.DisableSureClickConfirmMsg;
        }
    }
}
