// Stand-in part: one sunbed of a Sigma or Caliber timer console (see Sigma.cs, Caliber.cs), and
// the "key=value" options every console stand-in reads. A
// session runs through delay, run, cool-down and cleaning in real time, each phase's length in
// seconds; a bed is ready again once all have passed.
using System;

namespace Devices
{
    enum Phase { Ready, Delay, Running, CoolDown, Cleaning }

    class Bed
    {
        private DateTime delayEnd, runEnd, coolEnd, cleanEnd;

        /// <summary>A console's beds, as many as its "beds" option says (4 if not given).</summary>
        public static Bed[] ForConsole(string[] options)
        {
            Bed[] beds = new Bed[int.Parse(DeviceOptions.Get(options, "beds", "4"))];
            for (int i = 0; i < beds.Length; i++)
            {
                beds[i] = new Bed();
            }
            return beds;
        }

        public void Start(int delay, int run, int cool, int clean)
        {
            delayEnd = DateTime.Now.AddSeconds(delay);
            runEnd = delayEnd.AddSeconds(run);
            coolEnd = runEnd.AddSeconds(cool);
            cleanEnd = coolEnd.AddSeconds(clean);
        }

        /// <summary>Ends the delay or run at once; the cool-down and cleaning then follow.</summary>
        public void Stop()
        {
            DateTime now = DateTime.Now;
            if (now < runEnd)
            {
                TimeSpan cool = coolEnd - runEnd, clean = cleanEnd - coolEnd;
                delayEnd = runEnd = now;
                coolEnd = now + cool;
                cleanEnd = coolEnd + clean;
            }
        }

        /// <summary>The phase now and the whole seconds left in it (a part second counts as one).</summary>
        public Phase Now(out int secondsLeft)
        {
            DateTime now = DateTime.Now;
            Phase phase = now < delayEnd ? Phase.Delay : now < runEnd ? Phase.Running
                : now < coolEnd ? Phase.CoolDown : now < cleanEnd ? Phase.Cleaning : Phase.Ready;
            DateTime end = phase == Phase.Delay ? delayEnd : phase == Phase.Running ? runEnd
                : phase == Phase.CoolDown ? coolEnd : phase == Phase.Cleaning ? cleanEnd : now;
            secondsLeft = (int)Math.Ceiling((end - now).TotalSeconds);
            return phase;
        }
    }

    static class DeviceOptions
    {
        /// <summary>The value of a "key=value" option, or the fallback when it is not given.</summary>
        public static string Get(string[] options, string key, string fallback)
        {
            foreach (string option in options)
            {
                if (option.StartsWith(key + "=", StringComparison.Ordinal))
                {
                    return option.Substring(key.Length + 1);
                }
            }
            return fallback;
        }
    }
}
