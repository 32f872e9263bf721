using System;
using System.Reflection;
using CalmeTec;

namespace Ixvivik.IxvivikCommon
{
    public static class IxvivikCommonLib
    {
        private static LicenseObject License;

        /// <summary>
        /// The licence is bound to the assembly that calls this method; a key that is not valid
        /// for it throws.
        /// </summary>
        public static bool VerifyLicense(string Key)
        {
            License = LicenseObject.VerifyLicense(Key, Assembly.GetCallingAssembly());
            return true;
        }
    }
}
