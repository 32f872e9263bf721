using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// One short example per library that no program of this repository uses; the first
    /// argument picks it, the rest are handed to it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : string.Empty;
            string[] rest = args.Length > 1 ? args.Skip(1).ToArray() : new string[0];
            switch (name)
            {
                case "skins":
                    return SkinsExample.Run(rest);
                case "features":
                    return FeaturesExample.Run(rest);
                case "report":
                    return ReportExample.Run(rest);
                case "licence":
                    return LicenceExample.Run(rest);
                case "fingerprint":
                    return FingerprintExample.Run(rest);
                case "timers":
                    return TimersExample.Run(rest);
                default:
                    Console.WriteLine("Usage: Examples.exe <skins|features|report|licence|fingerprint|timers> [arguments]");
                    return 1;
            }
        }
    }
}
