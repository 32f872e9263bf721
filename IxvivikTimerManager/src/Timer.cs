/*
 * Holds one timer's state in public fields: a status, current and starting delay, run and
 * cool-down counts, minute bounds, a stop-request flag and a last-update time. CopyTo builds a new
 * Timer from each field, and CopyTimerArray applies it slot by slot, so callers get copies whose
 * fields can be changed without touching the originals.
 */
using System;

namespace Ixvivik.TimerManager
{
    public class Timer
    {
        public enum TimerStatus
        {
            NotKnown,
            Ready,
            Delay,
            Running,
            Paused,
            Stopped,
            DirtyBed,
            CoolDown,
            Error,
            Sending
        }

        public string TimerId;
        public string TimerName;
        public bool TimerStopRequested = false;

        /// <summary>
        /// Defaults to NotKnown, the same value that TimerStatusChangeEvent's parameterless
        /// constructor leaves in its Status.
        /// </summary>
        public TimerStatus CurrentStatus = TimerStatus.NotKnown;
        public int CurrentTime = 0;
        public int CurrentDelay = 0;
        public int CurrentCoolDown = 0;
        public int StartTime = 0;
        public int StartDelay = 0;
        public int StartCoolDown = 0;
        public int MinimumMinutes;
        public int MaximumMinutes;

        public DateTime LastUpdated;

        /// <summary>
        /// Returns a new Timer with every field copied.
        /// </summary>
        public Timer CopyTo()
        {
            return new Timer()
            {
                CurrentStatus = CurrentStatus,
                CurrentTime = CurrentTime,
                CurrentDelay = CurrentDelay,
                CurrentCoolDown = CurrentCoolDown,
                TimerStopRequested = TimerStopRequested,
                MinimumMinutes = MinimumMinutes,
                MaximumMinutes = MaximumMinutes,
                LastUpdated = LastUpdated,
                TimerId = TimerId,
                TimerName = TimerName,
                StartTime = StartTime,
                StartDelay = StartDelay,
                StartCoolDown = StartCoolDown
            };
        }

        /// <summary>
        /// The output keeps the input's length and positions, and null slots stay null. A null
        /// array throws when its Length is read.
        /// </summary>
        public static Timer[] CopyTimerArray(Timer[] timers)
        {
            Timer[] retVal = new Timer[timers.Length];
            for (int i = 0; i < timers.Length; i++)
            {
                if (timers[i] != null)
                    retVal[i] = timers[i].CopyTo();
                else
                    retVal[i] = null;
            }
            return retVal;
        }
    }
}
