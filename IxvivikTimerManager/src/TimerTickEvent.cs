/*
 * Defines the payloads and handler delegates for timer notifications. The tick event carries the
 * remaining delay, run and cool-down seconds, plus a display string for each, while the
 * status-change event carries only the raw second counts. The tick constructor picks which count
 * is the current one and formats every count through ConvertTimeToString. Each string field is
 * therefore fixed at construction and is not refreshed if the int fields are changed later.
 */
namespace Ixvivik.TimerManager
{
    public class TimerTickEvent
    {
        public string TimerId;
        public Timer.TimerStatus Status;
        public string RunTime;
        public string DelayTime;
        public string CoolDownTime;
        public string Time;
        public int RunTimeSecs;
        public int DelayTimeSecs;
        public int CoolDownSecs;
        public int TimeSecs;
        public int StartTime;
        public int StartDelay;
        public int StartCoolDown;

        /// <summary>
        /// Time is the phase now counting down: the delay, then the run, then the cool-down.
        /// </summary>
        public TimerTickEvent(string timerId, Timer.TimerStatus status, int runTimeSecs, int delayTimeSecs, int coolDownSecs, int startTime, int startDelay, int startCoolDown)
        {
            TimerId = timerId;
            Status = status;
            RunTimeSecs = runTimeSecs;
            DelayTimeSecs = delayTimeSecs;
            CoolDownSecs = coolDownSecs;
            // Takes the first non-zero value of delay, run and cool-down: delay 0, run 30 and
            // cool-down 60 give 30, and all zero gives 0.
            TimeSecs = delayTimeSecs > 0 ? delayTimeSecs : runTimeSecs > 0 ? runTimeSecs : coolDownSecs;
            RunTime = ConvertTimeToString(runTimeSecs);
            DelayTime = ConvertTimeToString(delayTimeSecs);
            CoolDownTime = ConvertTimeToString(coolDownSecs);
            Time = ConvertTimeToString(TimeSecs);
            StartTime = startTime;
            StartDelay = startDelay;
            StartCoolDown = startCoolDown;
        }

        /**
         * Converts an amount of seconds to a time string.
         * Even seconds displays a point, odd seconds a colon
         */
        public static string ConvertTimeToString(int time)
        {
            // For 125, seconds is 5 and minutes is 2, giving "02:05", while 130 gives "02.10".
            // Minutes are never wrapped into hours, so 6000 gives "100.00".
            var seconds = time % 60;
            var minutes = time / 60;

            string mStr = minutes.ToString();
            string sStr = seconds.ToString();
            if (seconds < 10)
            {
                sStr = "0" + seconds;
            }
            if (minutes < 10)
            {
                mStr = "0" + minutes;
            }
            if (seconds % 2 == 0)
            {
                return mStr + "." + sStr;
            }
            else
            {
                return mStr + ":" + sStr;
            }
        }
    }

    public class TimerStatusChangeEvent
    {
        public string TimerId;
        public Timer.TimerStatus Status;
        public int RunTimeSecs;
        public int DelayTimeSecs;
        public int CoolDownSecs;

        /// <summary>
        /// Leaves TimerId null, Status NotKnown and every count zero.
        /// </summary>
        public TimerStatusChangeEvent()
        { }
        public TimerStatusChangeEvent(string timerId, Timer.TimerStatus status, int runtime, int delayTime, int coolDownTime)
        {
            TimerId = timerId;
            Status = status;
            RunTimeSecs = runtime;
            DelayTimeSecs = delayTime;
            CoolDownSecs = coolDownTime;
        }
    }

    public delegate void TimerStatusChangeEventHandler(TimerStatusChangeEvent evt);

    public delegate void TimerTickEventHandler(TimerTickEvent evt);
}
