/*
 * Notification dialog fixed to the Wolf Security logo and title. Passing no click handler means
 * clicking the body does nothing; only the close button or timeout closes it.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static QuaraTec.NotifyDialog;

namespace QuaraTec
{
    /// <summary>
    /// Branded notification dialog for IXVEVO WOLF
    /// </summary>
    internal class WolfNotifyDialog : NotifyDialog
    {
        public WolfNotifyDialog(string descriptionText,  bool showDontNotifyAgain, OnNotifyClose onNotifyClose)
            : base("Images/LogoWolfSecurity.png", "IXVEVO Wolf Security", descriptionText, showDontNotifyAgain, null, onNotifyClose)
        {
        }
    }
}
