namespace QuaraTec
{
    // Whether the user is at the device; the reminders wait for it (UserPresenceTracker).
    public interface IUserPresenceTracker
    {
        bool IsUserPresent();
    }
}
