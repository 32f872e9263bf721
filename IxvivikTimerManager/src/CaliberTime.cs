using System;

namespace Ixvivik.TimerManager
{
    /// <summary>
    /// A Caliber remote's time reply (see GetCaliberTime): mode and status nibbles, four flags and
    /// the minutes and seconds left.
    /// </summary>
    public class CaliberTime
    {
        public CaliberTimerMode Mode { get; set; }
        public CaliberTimerStatus Status { get; set; }
        public bool IsCleaning { get; set; }
        public bool IsLockedOut { get; set; }
        public bool IsHeld { get; set; }
        public bool EmergencyStopped { get; set; }
        public byte Minutes { get; set; }
        public byte Seconds { get; set; }

        public static Timer.TimerStatus ConvertToTimerStatus(CaliberTime time, bool hasMinutesLeft)
        {
            if (time.EmergencyStopped)
                return Timer.TimerStatus.Error;
            if (time.IsCleaning)
                return Timer.TimerStatus.DirtyBed;
            switch (time.Status)
            {
                case CaliberTimerStatus.Delay:
                    return Timer.TimerStatus.Delay;
                case CaliberTimerStatus.Running:
                    // A held session is paused while minutes are left, and stopped when none are.
                    if (time.IsHeld)
                        return hasMinutesLeft ? Timer.TimerStatus.Paused : Timer.TimerStatus.Stopped;
                    return Timer.TimerStatus.Running;
                case CaliberTimerStatus.CoolDown:
                    return Timer.TimerStatus.CoolDown;
                default:
                    return Timer.TimerStatus.Ready;
            }
        }
    }

    /// <summary>
    /// Low nibble of byte 4 of a time reply.
    /// </summary>
    [Flags]
    public enum CaliberTimerMode
    {
        None = 0,
        Offline = 1
    }

    /// <summary>
    /// Low nibble of byte 5 of a time reply.
    /// </summary>
    public enum CaliberTimerStatus
    {
        Ready = 0,
        Delay = 1,
        Running = 2,
        CoolDown = 3
    }
}
