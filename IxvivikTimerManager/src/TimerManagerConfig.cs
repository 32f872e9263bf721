/*
 * Default settings: delay, cool-down minutes, and minimum and maximum minute bounds.
 */
namespace Ixvivik.TimerManager
{
    public class TimerManagerConfig
    {
        public int DefaultDelay = 60;
        public int CoolDownMinutes = 60;
        public int MinimumMinutes = 1;
        public int MaximumMinutes = 99;
    }
}
