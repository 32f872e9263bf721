using System;
using DevExpress.UserSkins;

namespace Examples
{
    /// <summary>Reads the skin information as a skin host does: display name, then resource prefix.</summary>
    static class SkinsExample
    {
        public static int Run(string[] args)
        {
            string[] info = new AppTrackerSkins().SkinInfo1;
            Console.WriteLine("Skin name:       " + info[0]);
            Console.WriteLine("Resource prefix: " + info[1]);
            return 0;
        }
    }
}
