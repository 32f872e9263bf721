namespace AppTracker.Common.Config
{
    /// <summary>The terminal's calendar row; this program reads nothing from it.</summary>
    public class CalendarConfig
    {
    }

    public static class CalendarConfigHelper
    {
        public static CalendarConfig Config;

        public static void SetConfig()
        {
            Config = AppTrackerConfigHelper.ReadConfigRow<CalendarConfig>();
        }
    }
}
