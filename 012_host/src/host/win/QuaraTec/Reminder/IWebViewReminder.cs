namespace QuaraTec
{
    // A reminder shown in the web view popup, told when its popup was shown and closed (Tray).
    public interface IWebViewReminder
    {
        void RememberPopupShown(string id);
        void RememberPopupClosed(string id, bool remindLater);
    }
}
