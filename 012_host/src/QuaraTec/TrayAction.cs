/*
 * Holds a management agent action together with prompt text, button labels and optional confirm
 * and cancel callbacks. The button labels default to the OK and Cancel resource strings.
 */
namespace QuaraTec
{
    public class TrayAction : ValneMex.BrManagementAgentAction
    {
        /// <summary>
        /// A null Confirm or Cancel makes WarningDialog hide the matching button.
        /// </summary>
        public System.Action Confirm { get; set; }
        public System.Action Cancel { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public string ConfirmButtonText { get; set; }
        public string CancelButtonText { get; set; }

        // Constructors
        public TrayAction(ValneMex.BrManagementAgentAction action)
            : base(action)
        {
            // Defaults
            this.ConfirmButtonText = ValneMex.Properties.Resources.Response_OK;
            this.CancelButtonText = ValneMex.Properties.Resources.Response_Cancel;
        }
    }
}
