using System;
using System.Reflection;
using CalmeTec;

namespace Ixvivik.TouchScreenGUI
{
    public static class TouchScreenLib
    {
        private static LicenseObject License;

        /// <summary>The theme the on-screen keyboard is drawn in.</summary>
        public static string KeyboardTheme;

        /// <summary>
        /// The licence is bound to the assembly that calls this method; a key that is not valid
        /// for it throws.
        /// </summary>
        public static bool VerifyLicense(string Key)
        {
            License = LicenseObject.VerifyLicense(Key, Assembly.GetCallingAssembly());
            return true;
        }

        /// <summary>Sets the keyboard theme; throws until VerifyLicense has succeeded.</summary>
        public static void Initialize(string Theme)
        {
            if (License == null)
                throw new Exception("Invalid License");
            License.VerifyDetails();
            KeyboardTheme = Theme;
        }
    }
}
