/*
 * Holds the license that VerifyLicense builds from a key. VerifyLicenseDetails throws until that
 * has been called.
 */
using System;
using System.Reflection;
using CalmeTec;

namespace Ixvivik.RaldeTra
{
    public static class RaldeTraLib
    {
        private static LicenseObject License;

        public static bool VerifyLicense(string Key)
        {
            // GetCallingAssembly gives the assembly that called this method, so the license is
            // checked against the caller.
            License = LicenseObject.VerifyLicense(Key, Assembly.GetCallingAssembly());

            return true;
        }

        public static string GetVersion()
        {
            return Assembly.GetAssembly(typeof(RaldeTraLib)).GetName().Version.ToString();
        }

        internal static bool VerifyLicenseDetails()
        {
            if (License == null)
            {
                throw new Exception("You have not verified your Biometrics license. Please verify before using.");
            }
            else
            {
                return License.VerifyDetails();
            }
        }
    }
}
