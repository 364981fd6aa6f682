namespace ValneMex {
    /// <summary>
    /// Called on both transitions; false means the user is not present.
    /// </summary>
    public interface IUserPresenceHandler {
        // userPresent == true when user logged in and logon/unlock was successful
        void OnUserPresenceEvent(bool userPresent);
    }
}
