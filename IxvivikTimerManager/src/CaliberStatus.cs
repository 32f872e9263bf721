namespace Ixvivik.TimerManager
{
    /// <summary>
    /// Where the link to a Caliber console stands: connected, registered, then logged in
    /// (computer mode).
    /// </summary>
    public enum CaliberStatus
    {
        NotConnected,
        Connected,
        Registered,
        LoggedIn,
        Error
    }

    /// <summary>
    /// Byte 4 of the reply to a set or stop command; 0 means the command was accepted.
    /// </summary>
    public enum CaliberCreditStatus
    {
        Accepted = 0
    }
}
