namespace AppTracker.Common
{
    /// <summary>The session the program runs in, set once at start-up.</summary>
    public abstract class AppTrackerSession
    {
        public static AppTrackerSession Instance;
    }

    /// <summary>A session that lasts as long as the process: one user at one terminal.</summary>
    public class AppTrackerStaticSession : AppTrackerSession
    {
    }
}
