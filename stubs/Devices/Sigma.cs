// Stand-in for a Sigma sunbed timer console (IxvivikTimerManager's SigmaTimerManager talks to it). Requests are
// ASCII: a control character, then text up to a line end, except the wake-up ctrl-P, which
// stands alone. Replies end with CR. The console is logged into in three steps (ctrl-P echoed;
// ctrl-D " :" console id "," password answered V, I or E with a three-character terminal;
// ctrl-D serial number echoed) and only then starts beds (ctrl-B), reports a bed (ctrl-C: a
// status flags digit and two digits of minutes) and prints its stored options (ctrl-G with the
// options password: the 84-byte block). ctrl-Q leaves computer mode. Errors are the codes 990
// (no such remote or request) and 998 (not logged in, wrong password).
// Options: id, password, serial, options (the options password), beds, station, manual (the
// manual control password), starttype, and per bed the seconds of pretime, fanrunon and lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Devices
{
    class Sigma
    {
        // One byte per character both ways, so the options block's values above 127 pass too.
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);
        private const char CtrlB = '\x02', CtrlC = '\x03', CtrlD = '\x04', CtrlG = '\x07', CtrlP = '\x10', CtrlQ = '\x11';

        private readonly string consoleId, password, serial, optionsPassword, station, manualPassword;
        private readonly int startType, preTime, fanRunOn, lockTime;
        private readonly Bed[] beds;
        private bool awake, passwordCorrect, computerMode;

        private Sigma(string[] options)
        {
            consoleId = DeviceOptions.Get(options, "id", "100");
            password = DeviceOptions.Get(options, "password", "1234");
            serial = DeviceOptions.Get(options, "serial", "5678");
            optionsPassword = DeviceOptions.Get(options, "options", "12345");
            station = DeviceOptions.Get(options, "station", "SIGMA");
            manualPassword = DeviceOptions.Get(options, "manual", "0000");
            startType = int.Parse(DeviceOptions.Get(options, "starttype", "1"));
            preTime = int.Parse(DeviceOptions.Get(options, "pretime", "0"));
            fanRunOn = int.Parse(DeviceOptions.Get(options, "fanrunon", "0"));
            lockTime = int.Parse(DeviceOptions.Get(options, "lock", "0"));
            beds = Bed.ForConsole(options);
        }

        public static int Run(Stream port, string[] options)
        {
            Sigma console = new Sigma(options);
            Console.WriteLine("Sigma console with " + console.beds.Length + " beds");
            while (true)
            {
                int first = port.ReadByte();
                if (first < 0)
                {
                    return 0;
                }
                List<byte> request = new List<byte> { (byte)first };
                while (first != CtrlP && first != '\n')
                {
                    first = port.ReadByte();
                    if (first < 0)
                    {
                        return 0;
                    }
                    request.Add((byte)first);
                }
                byte[] reply = Bytes.GetBytes(console.Answer(Bytes.GetString(request.ToArray())));
                port.Write(reply, 0, reply.Length);
            }
        }

        private string Answer(string request)
        {
            char command = request[0];
            string body = request.Substring(1).TrimEnd('\r', '\n');
            if (command == CtrlP)
            {
                awake = true;
                passwordCorrect = computerMode = false;
                return request;
            }
            if (command == CtrlQ)
            {
                awake = passwordCorrect = computerMode = false;
                return request;
            }
            if (command == CtrlD && awake && body.StartsWith(" :", StringComparison.Ordinal))
            {
                string[] login = body.Substring(2).Split(',');
                string terminal = consoleId.PadLeft(3, '0');
                passwordCorrect = login[0] == consoleId && login.Length == 2 && login[1] == password;
                return (passwordCorrect ? "V" : login[0] == consoleId ? "E" : "I") + terminal.Substring(terminal.Length - 3);
            }
            if (command == CtrlD && passwordCorrect)
            {
                computerMode = body == serial;
                return computerMode ? request : Error(command, 998);
            }
            if (!computerMode)
            {
                return Error(command, 998);
            }
            if (command == CtrlG)
            {
                return body == optionsPassword ? Bytes.GetString(StoredOptions()) : Error(command, 998);
            }
            int remote;
            if ((command != CtrlB && command != CtrlC) || body.Length < 2 || !int.TryParse(body.Substring(0, 2), out remote)
                || remote < 1 || remote > beds.Length)
            {
                return Error(command, 990);
            }
            Bed bed = beds[remote - 1];
            if (command == CtrlC)
            {
                int seconds;
                Phase phase = bed.Now(out seconds);
                int flags = phase == Phase.Delay ? 4 : phase == Phase.Cleaning ? 2 : phase == Phase.CoolDown ? 1 : 0;
                return CtrlC + body.Substring(0, 2) + flags + ((seconds + 59) / 60).ToString("00") + "\r";
            }
            int minutes;
            if (body.Length != 7 || !int.TryParse(body.Substring(4), out minutes) || (minutes > 99 && minutes != 999))
            {
                return Error(command, 990);
            }
            if (minutes == 0 || minutes == 999)
            {
                bed.Stop();
            }
            else
            {
                bed.Start(preTime, minutes * 60, fanRunOn, lockTime);
            }
            return request;
        }

        private static string Error(char command, int code)
        {
            return command + code.ToString() + "\r";
        }

        /// <summary>
        /// The 84-byte options block: station address 0-4, remotes 5, then per position (16 each)
        /// start type, pre time, fan run-on and lock time, password 70-77, manual password 78-82
        /// and '*' at 83.
        /// </summary>
        private byte[] StoredOptions()
        {
            byte[] block = new byte[84];
            Encoding.ASCII.GetBytes(station.PadRight(5).Substring(0, 5), 0, 5, block, 0);
            block[5] = (byte)beds.Length;
            for (int position = 1; position <= beds.Length; position++)
            {
                block[6 + position] = (byte)startType;
                block[22 + position] = (byte)preTime;
                block[38 + position] = (byte)fanRunOn;
                block[54 + position] = (byte)lockTime;
            }
            Encoding.ASCII.GetBytes(password.PadRight(8).Substring(0, 8), 0, 8, block, 70);
            Encoding.ASCII.GetBytes(manualPassword.PadRight(5).Substring(0, 5), 0, 5, block, 78);
            block[83] = (byte)'*';
            return block;
        }
    }
}
