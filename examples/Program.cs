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
                case "timers":
                    return TimersExample.Run(rest);
                default:
                    Console.WriteLine("Usage: Examples.exe <skins> [arguments]");
                    return 1;
            }
        }
    }
}
