// Stand-in for a Caliber iRATE sunbed timer console (IxvivikTimerManager's CaliberTimerManager talks to it).
// Frames are binary: 0x4A, a command, a remote, the payload's length, then the payload; numbers
// are big-endian. 0x10 connects and 0x11 leaves computer mode (both echoed); 0x0A registers a
// PC by registration number and console password, 0x0C logs it in by registration and serial
// number (the answer is 'V' when they match the values the console was started with, else
// 'I'); once logged in, 0x04 reports a remote (mode: 1 offline; status: 0 ready, 1 delay,
// 2 running, 3 cool-down, bit 4 cleaning; minutes and seconds left in BCD), 0x03 starts a
// remote for the minutes in the payload's second byte and 0x18 stops it (credit status 0 when
// accepted, 1 when refused).
// Options: reg, password, serial, beds, and per bed the seconds of delay, cool and clean.
using System;
using System.IO;

namespace Devices
{
    class Caliber
    {
        private const byte Head = 0x4A, Accepted = 0x56, Refused = 0x49;

        private readonly int registration, password, serial, delay, cool, clean;
        private readonly Bed[] beds;
        private bool registered, loggedIn;

        private Caliber(string[] options)
        {
            registration = int.Parse(DeviceOptions.Get(options, "reg", "1000"));
            password = int.Parse(DeviceOptions.Get(options, "password", "1234"));
            serial = int.Parse(DeviceOptions.Get(options, "serial", "5678"));
            delay = int.Parse(DeviceOptions.Get(options, "delay", "0"));
            cool = int.Parse(DeviceOptions.Get(options, "cool", "0"));
            clean = int.Parse(DeviceOptions.Get(options, "clean", "0"));
            beds = Bed.ForConsole(options);
        }

        public static int Run(Stream port, string[] options)
        {
            Caliber console = new Caliber(options);
            Console.WriteLine("Caliber console with " + console.beds.Length + " beds");
            while (true)
            {
                byte[] header = Read(port, 4);
                byte[] payload = header == null ? null : Read(port, header[3]);
                if (payload == null)
                {
                    return 0;
                }
                if (header[0] != Head)
                {
                    continue;
                }
                byte[] reply = console.Answer(header, payload);
                port.Write(reply, 0, reply.Length);
            }
        }

        private static byte[] Read(Stream port, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = port.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                bytes[i] = (byte)b;
            }
            return bytes;
        }

        private byte[] Answer(byte[] header, byte[] payload)
        {
            byte command = header[1], remote = header[2];
            if (command == 0x10 || command == 0x11)
            {
                loggedIn = false;
                return header;
            }
            if (command == 0x0A && payload.Length == 4)
            {
                registered = Number(payload, 0) == registration && Number(payload, 2) == password;
                return new byte[] { Head, command, 0, 5, payload[0], payload[1], registered ? Accepted : Refused,
                    (byte)((registered ? registration : 0) >> 8), (byte)(registered ? registration : 0) };
            }
            if (command == 0x0C && payload.Length == 4)
            {
                loggedIn = registered && Number(payload, 0) == registration && Number(payload, 2) == serial;
                return new byte[] { Head, command, 0, 3, loggedIn ? Accepted : Refused,
                    (byte)((loggedIn ? registration : 0) >> 8), (byte)(loggedIn ? registration : 0) };
            }
            Bed bed = loggedIn && remote >= 1 && remote <= beds.Length ? beds[remote - 1] : null;
            if (command == 0x04 && loggedIn)
            {
                int seconds = 0;
                Phase phase = bed == null ? Phase.Ready : bed.Now(out seconds);
                byte status = (byte)(phase == Phase.Delay ? 1 : phase == Phase.Running ? 2 : phase == Phase.CoolDown ? 3 : 0);
                return new byte[] { Head, command, remote, 4, (byte)(bed == null ? 1 : 0),
                    (byte)(status | (phase == Phase.Cleaning ? 1 << 4 : 0)), Bcd(seconds / 60), Bcd(seconds % 60) };
            }
            if ((command == 0x03 && payload.Length == 3 && payload[1] > 0) || command == 0x18)
            {
                if (bed != null && command == 0x03)
                {
                    bed.Start(delay, payload[1] * 60, cool, clean);
                }
                else if (bed != null)
                {
                    bed.Stop();
                }
                return new byte[] { Head, command, remote, 1, (byte)(bed != null ? 0 : 1) };
            }
            return new byte[] { Head, command, remote, 1, 1 };
        }

        private static int Number(byte[] bytes, int index)
        {
            return (bytes[index] << 8) | bytes[index + 1];
        }

        private static byte Bcd(int value)
        {
            return (byte)(((value / 10) << 4) | (value % 10));
        }
    }
}
