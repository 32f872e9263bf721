// Stand-in for a caller-ID modem (Hayes AT commands), run by Program.cs as "modem". It echoes
// what it is sent (until ATE0), answers each line holding an AT command with OK, and once a
// caller-ID command (+VCID=1, #CID=1, %CCID=1, +CLIP=1) has switched caller ID on, reports each
// call with RING then DATE, TIME and NMBR. A call is a line of standard input holding the
// caller's number, or a line added to the file given as option, which it watches.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Devices
{
    static class Modem
    {
        static readonly object writeLock = new object();
        static Stream output;
        static bool echo = true;
        static bool callerId;

        public static int Run(PtyStream port, string[] options)
        {
            output = port;
            new Thread(() => ReadCommands(port)) { IsBackground = true }.Start();
            Console.WriteLine("Modem ready on " + port.Name);
            TextReader calls = Console.In;
            if (options.Length > 0)
            {
                FileStream file = new FileStream(options[0], FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
                file.Seek(0, SeekOrigin.End);
                calls = new StreamReader(file);
            }
            while (true)
            {
                string number = calls.ReadLine();
                if (number == null && options.Length == 0)
                    return 0;
                if (number == null)
                    Thread.Sleep(200);
                else if (number.Trim() != "")
                    Ring(number.Trim());
            }
        }

        static void Ring(string number)
        {
            DateTime now = DateTime.Now;
            string report = "\r\nRING\r\n";
            if (callerId)
                report += "\r\nDATE = " + now.ToString("MMdd") + "\r\nTIME = " + now.ToString("HHmm") + "\r\nNMBR = " + number + "\r\n";
            Write(report);
            Console.WriteLine("Call from " + number + (callerId ? "" : " (caller ID is off: not sent)"));
        }

        static void ReadCommands(Stream port)
        {
            StringBuilder line = new StringBuilder();
            try
            {
                int b;
                while ((b = port.ReadByte()) >= 0)
                {
                    if (echo)
                        Write(((char)b).ToString());
                    if (b != '\r')
                    {
                        line.Append((char)b);
                        continue;
                    }
                    string text = line.ToString().ToUpperInvariant();
                    line.Clear();
                    int at = text.IndexOf("AT");
                    if (at < 0)
                        continue;
                    string command = text.Substring(at + 2);
                    if (command.Contains("E0"))
                        echo = false;
                    else if (command.Contains("E1"))
                        echo = true;
                    if (command.Contains("CID=1") || command.Contains("CLIP=1"))
                        callerId = true;
                    Console.WriteLine("Command AT" + command);
                    Write("\r\nOK\r\n");
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Line closed: " + ex.Message);
            }
            Environment.Exit(0);
        }

        static void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            lock (writeLock)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }
    }
}
