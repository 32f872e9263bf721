// Stand-in for a TMax II sunbed timer console on the far end of a serial line. It answers the
// 8-byte frames that TMaxTimerManager sends, from the state of its beds, which count down in
// real time: delay, run, cool-down, dirty bed until cleaned, then ready again.
// Options: beds=N (beds on the console, default 4), clean=S (seconds until a dirty bed has been
// cleaned, default 10).
using System;
using System.IO;
using System.Linq;

namespace Devices
{
    static class TMax
    {
        static readonly byte[] Ack = { 0x06, 0x00, 0x06 };
        static readonly byte[] Nak = { 0x15, 0x00, 0x15 };
        static readonly byte[] GetSeconds = { 0x2A, 0, 0, 0x8D, 0xB5, 0, 0x25, 0xE9 };
        static readonly byte[] GetStatus = { 0x2A, 0, 0, 0x84, 0xB1, 0, 0x77, 0xBC };
        static readonly byte[] GetTimeOut = { 0x2A, 0, 0, 0x82, 0xB0, 0, 0xF6, 0x2D };
        static readonly byte[] GetCoolDown = { 0x2A, 0, 0, 0x01, 0xB0, 0, 0x94, 0x27 };
        static readonly byte[] GetTemp = { 0x2A, 0, 0, 0x03, 0xB1, 0, 0xC9, 0x76 };
        // The longest session a bed takes, reported as its time-out.
        const int MaxMinutes = 99;
        // Settings by the selector of a config frame: 3 delay, 9 dirty bed, 2 sound, 13 cool-down, 10 lockout.
        const int DirtyBedSetting = 9, CoolDownSetting = 13;

        // The values are the status codes the console reports.
        enum Phase { Ready = 0, Delay = 1, Running = 3, DirtyBed = 4, CoolDown = 5 }

        class Bed
        {
            public Phase Phase = Phase.Ready;
            public DateTime PhaseEnd;
            public int RunMinutes, DelayMinutes, CleanSeconds;
            public bool DirtyAfter;
            public byte[] Settings = new byte[16];

            int Duration(Phase phase)
            {
                switch (phase)
                {
                    case Phase.Delay: return DelayMinutes * 60;
                    case Phase.Running: return RunMinutes * 60;
                    case Phase.CoolDown: return Settings[CoolDownSetting] * 60;
                    case Phase.DirtyBed: return DirtyAfter && Settings[DirtyBedSetting] == 1 ? CleanSeconds : 0;
                    default: return 0;
                }
            }

            static Phase Next(Phase phase)
            {
                return phase == Phase.Delay ? Phase.Running : phase == Phase.Running ? Phase.CoolDown
                    : phase == Phase.CoolDown ? Phase.DirtyBed : Phase.Ready;
            }

            void Enter(Phase phase, DateTime at)
            {
                Phase = phase;
                PhaseEnd = at.AddSeconds(Duration(phase));
            }

            // Moves on through every phase that has ended by now.
            public void Advance(DateTime now)
            {
                while (Phase != Phase.Ready && now >= PhaseEnd)
                    Enter(Next(Phase), PhaseEnd);
            }

            // A run of 0 minutes stops the bed: a session ends and goes on to its cool-down; a
            // dirty bed counts as cleaned.
            public void Set(int run, bool dirtyAfter, int delay, DateTime now)
            {
                if (run > 0)
                {
                    RunMinutes = run;
                    DelayMinutes = delay;
                    DirtyAfter = dirtyAfter;
                    Enter(Phase.Delay, now);
                }
                else if (Phase == Phase.Delay || Phase == Phase.Running)
                    Enter(Phase.CoolDown, now);
                else if (Phase == Phase.DirtyBed)
                    Phase = Phase.Ready;
                Advance(now);
            }

            public int SecondsLeft(DateTime now)
            {
                return Phase == Phase.Ready || Phase == Phase.DirtyBed ? 0 : (int)Math.Ceiling((PhaseEnd - now).TotalSeconds);
            }
        }

        public static int Run(Stream port, string[] options)
        {
            int clean = int.Parse(DeviceOptions.Get(options, "clean", "10"));
            Bed[] beds = Enumerable.Range(0, int.Parse(DeviceOptions.Get(options, "beds", "4"))).Select(i => new Bed { CleanSeconds = clean }).ToArray();
            byte[] frame = new byte[8];
            Console.WriteLine("TMax console with " + beds.Length + " beds");
            try
            {
                while (ReadFrame(port, frame))
                {
                    DateTime now = DateTime.Now;
                    foreach (Bed bed in beds)
                        bed.Advance(now);
                    byte[] reply = Answer(frame, beds, now);
                    port.Write(reply, 0, reply.Length);
                    port.Flush();
                }
            }
            catch (IOException)
            {
                // The line has gone.
            }
            return 0;
        }

        static byte[] Answer(byte[] frame, Bed[] beds, DateTime now)
        {
            if (frame[0] == 0x2A)
            {
                // Queries: the request's first six bytes, then each bed's value.
                Func<Bed, byte[]> perBed = null;
                if (frame.SequenceEqual(GetStatus))
                    perBed = b => new[] { (byte)b.Phase };
                else if (frame.SequenceEqual(GetSeconds))
                    perBed = b => new[] { (byte)(b.SecondsLeft(now) & 0xFF), (byte)(b.SecondsLeft(now) >> 8) };
                else if (frame.SequenceEqual(GetTimeOut))
                    perBed = b => new[] { (byte)MaxMinutes };
                else if (frame.SequenceEqual(GetCoolDown))
                    perBed = b => new[] { (byte)(b.Phase == Phase.CoolDown ? (b.SecondsLeft(now) + 59) / 60 : 0) };
                else if (frame.SequenceEqual(GetTemp))
                    perBed = b => new[] { (byte)b.RunMinutes };
                return perBed == null ? Nak : frame.Take(6).Concat(beds.SelectMany(perBed)).ToArray();
            }
            // Commands: C8, command, one-based bed, three values, a zero, the sum of the others.
            int bed = frame[2] - 1;
            if (frame[7] != (byte)frame.Take(7).Sum(b => b))
                return Nak;
            if (frame[1] == 0x1F)
                return Ack;
            if (bed < 0 || bed >= beds.Length)
                return Nak;
            if (frame[1] == 0x21 && frame[4] < beds[bed].Settings.Length)
            {
                beds[bed].Settings[frame[4]] = frame[3];
                return Ack;
            }
            if (frame[1] == 0x1E && frame[3] <= MaxMinutes)
            {
                beds[bed].Set(frame[3], frame[4] == 1, frame[5], now);
                return Ack;
            }
            return Nak;
        }

        // A frame begins with 0x2A (query) or 0xC8 (command); other bytes are skipped.
        static bool ReadFrame(Stream port, byte[] frame)
        {
            int b;
            do
            {
                b = port.ReadByte();
                if (b < 0)
                    return false;
            } while (b != 0x2A && b != 0xC8);
            frame[0] = (byte)b;
            for (int i = 1; i < frame.Length; i++)
            {
                if ((b = port.ReadByte()) < 0)
                    return false;
                frame[i] = (byte)b;
            }
            return true;
        }
    }
}
