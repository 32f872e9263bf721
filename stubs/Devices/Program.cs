// Stand-in for the devices at the far end of a serial line, which this machine lacks: sunbed
// timer consoles and a caller-ID modem. It opens its end of a pseudo-terminal pair made by
// socat (the program under test opens the other end as its serial port) and answers as the
// device named by the first argument would.
using System;
using System.IO;

namespace Devices
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Devices.exe <device> <pty> [options]");
                return 1;
            }
            string[] options = new string[args.Length - 2];
            Array.Copy(args, 2, options, 0, options.Length);
            using (FileStream port = new FileStream(args[1], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                switch (args[0])
                {
                    case "modem": return Modem.Run(port, options);
                    case "tmax":
                        return TMax.Run(port, options);
                    case "sigma":
                        return Sigma.Run(port, options);
                    case "caliber":
                        return Caliber.Run(port, options);
                    default:
                        Console.WriteLine("Unknown device: " + args[0]);
                        return 1;
                }
            }
        }
    }
}
