namespace Ixvivik.TimerManager
{
    /// <summary>
    /// A Sigma remote's state, from the flags digit of its time reply (see GetSigmaStatus).
    /// </summary>
    public enum SigmaStatus
    {
        None,
        Delay,
        PushButtonStart,
        CleanMode,
        InFanRunOn
    }
}
