/*
 * Stores the result of a license check for later use by CheckLicense, and reports this library's
 * assembly version. CheckLicense throws until VerifyLicense has been called.
 */
using System;
using System.Reflection;
using CalmeTec;

namespace Ixvivik.TimerManager
{
  public class TimerManagerLib
  {
    private static LicenseObject LICENSE = null;

    /// <summary>
    /// GetCallingAssembly identifies whichever assembly called this method. The method returns true
    /// once the check returns, and validity is tested later by CheckLicense.
    /// </summary>
    public static bool VerifyLicense(string Key)
    {
      LICENSE = LicenseObject.VerifyLicense(Key, Assembly.GetCallingAssembly());
      return true;
    }

    public static String GetVersion()
    {
      return Assembly.GetAssembly(typeof(TimerManagerLib)).GetName().Version.ToString();
    }

    internal static bool CheckLicense()
    {
      // Ensure Valid License
      if (LICENSE == null)
        throw new Exception("License is not set.");

      // Verify License is Valid
      return LICENSE.VerifyDetails();
    }
  }
}
