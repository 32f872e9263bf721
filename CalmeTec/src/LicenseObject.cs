/*
 * Decrypts a license key into a LicenseObject and checks it against either the calling assembly or
 * a supplied GUID. Both VerifyLicense overloads read the GUID attribute of assembly a and strip
 * its hyphens. That string serves both as the decryption key and as a constructor argument
 * alongside the decrypted text. One overload then runs VerifyDetails against
 * Assembly.GetCallingAssembly, and the other runs VerifyApplicationDetails against the given GUID.
 * Every failure, including a mismatch or expiry, is rethrown as the same "Not a valid Key"
 * exception. GetLicenseValue exposes selected fields by name, gated by AttList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CalmeTec
{
    public partial class LicenseObject
    {
        /// <summary>
        /// Names that GetLicenseValue may return; any other name yields null.
        /// </summary>
        private List<string> AttList;
        private string _ApplicationName;
        private string _UIFramework;
        private string _ProtectedLibraryGuid;
        private string _ModelFramework;
        private string _AllowedAssemblyVersion;
        /// <summary>
        /// Null means the license never expires, and both expiry checks skip the comparison then.
        /// </summary>
        private DateTime? _ExpireDate;
        private string _Developmentrefix;
        private string _CustomerEmail;
        private string _CustomerCompany;
        private string _CustomerName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLicenseValue(string ValueName)
        {
            // Acts as a whitelist: a name handled by the switch still returns null unless it is
            // listed.
            if (!AttList.Contains(ValueName))
                return null;
            switch (ValueName)
            {
                case "CustomerEmail":
                    return _CustomerEmail;
                case "ExpireDate":
                    // A null _ExpireDate gives an empty string here, since Nullable ToString
                    // returns "" when there is no value.
                    return _ExpireDate.ToString();
                case "AllowedAssemblyVersion":
                    return _AllowedAssemblyVersion;
                case "UIFramework":
                    return _UIFramework;
                case "ModelFramework":
                    return _ModelFramework;
                case "Developmentrefix":
                    return _Developmentrefix;
                default:
                    return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyDetails()
        {
            // A license without a protected GUID counts as not an application license.
            if (string.IsNullOrEmpty(_ProtectedLibraryGuid))
                throw new Exception("This License is not an Application License");
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyDetails(Assembly ProtectedAssembly)
        {
            // Indexing [0] throws when the assembly has no GuidAttribute. VerifyLicense catches
            // that and reports "Not a valid Key".
            object[] objArray = ProtectedAssembly.GetCustomAttributes(typeof(GuidAttribute), true);
            var str1 = (objArray[0] as GuidAttribute).Value;
            var versionInfo = FileVersionInfo.GetVersionInfo(ProtectedAssembly.Location);
            var str2 = versionInfo.FileMajorPart + "." + versionInfo.FileMinorPart;
            // An empty allowed version skips this check. Otherwise a mismatch throws only when the
            // major parts differ and the allowed value's second part also differs from
            // _CustomerName. For example, allowed "2.5" against actual "2.7" does not throw,
            // because the majors match.
            if (_AllowedAssemblyVersion != string.Empty && 
                _AllowedAssemblyVersion != str2)
            {
                var allowedParts = _AllowedAssemblyVersion.Split('.');
                if (allowedParts[0] != str2.Split('.')[0] && allowedParts[1] != _CustomerName)
                    throw new Exception("The Assembly Version is not Allowed");
            }
            if (_ProtectedLibraryGuid != str1)
                throw new Exception("The Accessed Assembly is not Allowed");
            // An empty _ModelFramework disables this check; otherwise it must equal the email from
            // MachineIdentity.UserInfo.Email.
            if (_ModelFramework != string.Empty)
            {
                if (_ModelFramework != MachineIdentity.UserInfo.Email())
                    throw new Exception("The Licensed Email Address is not Matching");
            }
            // Expiry is compared against local time from DateTime.Now.
            if (_ExpireDate.HasValue && _ExpireDate < DateTime.Now)
                throw new Exception("The License is Expired");
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyApplicationDetails(string protectedGuid)
        {
            if (_ProtectedLibraryGuid != protectedGuid)
                throw new Exception("The Accessed Application is not Allowed");
            if (_ModelFramework != string.Empty && _ModelFramework != MachineIdentity.UserInfo.Email())
                throw new Exception("The Licensed Email Address is not Matching");
            if (_ExpireDate.HasValue && _ExpireDate < DateTime.Now)
                throw new Exception("The License is Expired");
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseObject VerifyLicense(string Key, Assembly a)
        {
            try
            {
                // GetCallingAssembly returns the assembly of whoever called VerifyLicense.
                // NoInlining keeps this frame, so inlining cannot shift the result to the caller's
                // caller.
                var callingAssembly = Assembly.GetCallingAssembly();
                var CoverBaseGuid = "";
                try
                {
                    var customAttributes = a.GetCustomAttributes(typeof(GuidAttribute), true);
                    // Hyphens are removed, so a GUID written as 8-4-4-4-12 groups becomes 32 hex
                    // characters.
                    CoverBaseGuid = ((GuidAttribute)customAttributes[0]).Value.Replace("-", "");
                }
                catch (Exception ex)
                {
                    // The outer catch replaces this message with "Not a valid Key", so callers
                    // never see it.
                    throw new Exception("Missing Guid attribute on License Assembly");
                }

                // The decryption key is the GUID of a, not of the protected assembly.
                var Decrypted = Encryption.Decrypt(Key, CoverBaseGuid);
                var licenseObject = new LicenseObject(Decrypted, CoverBaseGuid);
                licenseObject.VerifyDetails(callingAssembly);
                return licenseObject;
            }
            catch (Exception ex)
            {
                // The original exception is discarded, so callers cannot tell which check failed.
                throw new Exception("Not a valid Key");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseObject VerifyLicense(string Key, Assembly a, string ProtectedGuid)
        {
            try
            {
                var CoverBaseGuid = "";
                try
                {
                    var customAttributes = a.GetCustomAttributes(typeof(GuidAttribute), true);
                    CoverBaseGuid = ((GuidAttribute)customAttributes[0]).Value.Replace("-", "");
                }
                catch (Exception ex)
                {
                    throw new Exception("Missing Guid attribute on License Assembly");
                }

                var Decrypted = Encryption.Decrypt(Key, CoverBaseGuid);
                var licenseObject = new LicenseObject(Decrypted, CoverBaseGuid);
                // Checks against ProtectedGuid rather than the calling assembly, and skips the
                // version comparison.
                licenseObject.VerifyApplicationDetails(ProtectedGuid);
                return licenseObject;
            }
            catch (Exception ex)
            {
                throw new Exception("Not a valid Key");
            }
        }
    }
}
