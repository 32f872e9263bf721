/*
 * Builds a hardware ID for the licensing requests from WMI properties of the processor, baseboard
 * and disk drives. GenerateComponentID reduces four WMI values to eight check letters.
 * GetHardwareID then appends application and check letters, permutes the twelve characters with a
 * matrix seeded from the AppCode, and formats them as three groups of four. WMI results are kept
 * in a process-wide cache keyed by class and property, which most lookups both read and fill.
 */
using System;
using System.Collections;
using System.Management;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;

namespace Ixvivik.ApplicationServicesClientHelper
{
    public class ApplicationServicesHardwareIDHelper
    {
        /// <summary>
        /// Maps "class:property" to the string found. An empty string is cached as well, so a class
        /// with no instances is not queried again by cached lookups.
        /// </summary>
        private static Hashtable _wmiIdentifiersCache = new Hashtable();

        /// <summary>
        /// ConvertStringToInt of the AppCode seeds the permutation, and size 11 yields 12
        /// positions, matching the 12 characters that GetHardwareID builds.
        /// </summary>
        private static int[] GetHardwareIDMatrix(ApplicationInformation AppInfo)
        {
            return ApplicationServicesEncodeDecodeHelper.GetMatrix(ApplicationServicesEncodeDecodeHelper.ConvertStringToInt(AppInfo.AppCode), 11);
        }

        /// <summary>
        /// Assembles 8 component letters, one AppCode check letter, the fixed "JC" and a check
        /// letter over those 11, giving 12 characters. EncodeMatrix then reorders them, and because
        /// the lengths match it does not produce "Fail". The result has the form XXXX-XXXX-XXXX.
        /// </summary>
        public static string GetHardwareID(ApplicationInformation AppInfo)
        {
            string strMainChars = GenerateComponentID();
            string strChecksum = new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(AppInfo.AppCode, 25) + 65), 1);
            string strCheckDigit = "JC";
            string strChecksum2 = new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strMainChars + strChecksum + strCheckDigit, 25) + 65), 1);
            return CreateHardwareIDChars(ApplicationServicesEncodeDecodeHelper.EncodeMatrix(strMainChars + strChecksum + strCheckDigit + strChecksum2, GetHardwareIDMatrix(AppInfo)));
        }

        /// <summary>
        /// The second Insert counts the first hyphen, so hyphens land at indexes 4 and 9 and the
        /// groups are four characters long. Input shorter than 8 characters throws.
        /// </summary>
        private static string CreateHardwareIDChars(string HardwareID)
        {
            return HardwareID.Insert(4, "-").Insert(9, "-");
        }

        /// <summary>
        /// EncodeROT13 undoes itself, so the stored value is expected to be EncodeROT13 of the
        /// component ID. The check regenerates the component ID from WMI on each call.
        /// </summary>
        internal static bool ValidateComponentID(string ComponentID)
        {
            if (ApplicationServicesEncodeDecodeHelper.EncodeROT13(ComponentID) == GenerateComponentID()) return true;

            return false;
        }

        /// <summary>
        /// HardwareID plus AppCode must be at least 12 characters long, or Substring throws.
        /// Returns two letters, computed by CheckSumAdd over characters 0-3 and 8-11.
        /// </summary>
        private static string CreateHWIDCheckSum(string HardwareID, string AppCode)
        {
            string strBigString = HardwareID + AppCode;
            string strSMux1 = strBigString.Substring(0, 4);
            string strSMux2 = strBigString.Substring(4, 4);
            string strSMux3 = strBigString.Substring(8, 4);

            return new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strSMux1, 25) + 65), 1) +
                new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strSMux3, 25) + 65), 1);
        }

        
        /// <summary>
        /// Only four of the lookups feed the result: processor ID, baseboard product, disk
        /// signature and disk model; the other lookups only fill the cache. Each of the four values
        /// gives an additive and a multiplicative check letter, eight letters in all.
        /// </summary>
        internal static string GenerateComponentID()
        {
            string strVal1 = getWMIIdentifier("Win32_Processor", "ProcessorID", true);
            getWMIIdentifier("Win32_MotherboardDevice", "Name", true);
            getWMIIdentifier("Win32_MotherboardDevice", "Caption", true);
            getWMIIdentifier("Win32_MotherboardDevice", "Description", true);
            getWMIIdentifier("Win32_MotherboardDevice", "DeviceID", true);
            getWMIIdentifier("Win32_BIOS", "Manufacturer", true);
            getWMIIdentifier("Win32_BIOS", "SMBIOSBIOSVersion", true);
            getWMIIdentifier("Win32_BIOS", "IdentificationCode", true);
            getWMIIdentifier("Win32_BIOS", "SerialNumber", true);
            getWMIIdentifier("Win32_BIOS", "ReleaseDate", true);
            string strVal2 = getWMIIdentifier("Win32_BaseBoard", "Product", true);
            getWMIIdentifier("Win32_BIOS", "Version", true);
            getWMIIdentifier("Win32_BIOS", "BuildNumber", true);
            getWMIIdentifier("Win32_BIOS", "InstallDate", true);
            getWMIIdentifier("Win32_DiskDrive", "Name", true);
            getWMIIdentifier("Win32_DiskDrive", "Model", true);
            // Passing false bypasses the cache for both reading and writing, so this value is
            // queried from WMI on every call.
            string strVal3 = getWMIIdentifier("Win32_DiskDrive", "Signature", false);
            getWMIIdentifier("Win32_DiskDrive", "Manufacturer", true);
            getWMIIdentifier("Win32_DiskDrive", "Signature", true);
            getWMIIdentifier("Win32_DiskDrive", "TotalHeads", true);
            getWMIIdentifier("Win32_BaseBoard", "Manufacturer", true);
            getWMIIdentifier("Win32_BaseBoard", "Name", true);
            string strVal4 = getWMIIdentifier("Win32_DiskDrive", "Model", true);
            getWMIIdentifier("Win32_BaseBoard", "Version", true);
            getWMIIdentifier("Win32_BaseBoard", "SerialNumber", true);
            getWMIIdentifier("Win32_BaseBoard", "Product", true);

            return (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strVal1, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(strVal1, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strVal2, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(strVal2, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strVal3, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(strVal3, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(strVal4, 25) + 65), 1) +
                    new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(strVal4, 25) + 65), 1)
                ).Substring(0, 8);
        }

        /// <summary>
        /// Returns the property of the first instance that is not a USB disk; once a value or
        /// "Unknown_Property" is set, later instances are not consulted. A null property makes
        /// ToString throw, and that is what yields "Unknown_Property".
        /// </summary>
        private static string getWMIIdentifier(string wmiClass, string wmiProperty, bool useCache)
        {
            //Cache the identifiers that are theoretically static. This will speed
            //things up considerably since the HardwareID is generated many times over.
            string cacheKey = wmiClass + ":" + wmiProperty;
            if (useCache && _wmiIdentifiersCache.Contains(cacheKey))
            {
                return _wmiIdentifiersCache[cacheKey] as string;
            }

            var result = "";
            var mc = new ManagementClass(wmiClass);
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if (wmiClass.Equals("Win32_DiskDrive"))
                {
                    if (mo["InterfaceType"] != null && mo["InterfaceType"].ToString().Equals("USB"))
                        continue; // skip USB drives.
                    if (mo["InterfaceType"] == null)
                    {
                        ushort[] caps = (ushort[])mo["Capabilities"];
                        foreach (ushort cap in caps)
                        {
                        }
                    }
                }
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                        result = "Unknown_Property";
                    }
                }
            }

            if (useCache)
                _wmiIdentifiersCache[cacheKey] = result;
            return result;
        }
    }
}
