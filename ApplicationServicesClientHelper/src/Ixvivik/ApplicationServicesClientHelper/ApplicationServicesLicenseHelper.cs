/*
 * Checks license codes locally against an ApplicationInformation record, and builds or reads
 * feature-set codes, through static methods that share no state. Every check decodes the license
 * code, with dashes stripped, using a matrix built from AppInfo.AppCode, then reads single
 * positions of the decoded text. Index 19 holds the level letter, 18 the overall checksum, 14 to
 * 17 per-field checksums, 8 to 13 an encoded end date and 0 to 7 a component ID. The level read
 * from index 19 decides how many checks run, each level adding one check to those of the level
 * below. VerifyRegisterLicenseLocal handles only the trial activation code and VerifyLicenseLocal
 * only the others, and both turn any exception into false.
 */
using System;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;

namespace Ixvivik.ApplicationServicesClientHelper
{
    /// <summary>
    /// Has only static methods and no fields, so nothing is cached between calls; each check
    /// decodes the license code again on its own.
    /// </summary>
    public class ApplicationServicesLicenseHelper
    {

        #region Static Methods

        /// <summary>
        /// Treats states 20 through 50 inclusive as invalid: 20 and 50 return true, 19 and 51
        /// return false, and every other value, negatives included, returns false.
        /// </summary>
        public static bool IsInvalidLicenseState(int State)
        {
            if (State >= 20 && 
                State <= 50)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int[] GetLicenseCodeMatrix(ApplicationInformation AppInfo)
        {
            // The matrix depends only on AppInfo.AppCode, turned into an int by
            // ConvertStringToInt, and on the constant 19; every decode in this class calls this
            // method again instead of reusing a stored matrix.
            return ApplicationServicesEncodeDecodeHelper.GetMatrix(ApplicationServicesEncodeDecodeHelper.ConvertStringToInt(AppInfo.AppCode), 19);
        }

        /// <summary>
        /// Builds a code as the current component ID followed by the feature set in base 26;
        /// GetFeatureSet reverses it only when the same component ID prefix is produced at read
        /// time.
        /// </summary>
        public static string GetFeatureSetCode(long FeatureSet)
        {
            char[] ArrayCodeFeatureSet = ApplicationServicesEncodeDecodeHelper.ToBase26(FeatureSet, 1);
            // The prefix comes from GetComponentIDEncode, so the same FeatureSet yields a
            // different code whenever the component ID differs.
            string CodeAppID = GetComponentIDEncode();
            string CodeFeatureSet = new string(ArrayCodeFeatureSet);
            return CodeAppID + CodeFeatureSet;
        }

        public static long GetFeatureSet(string FeatureSetCode)
        {
            // Returns 0 in several cases: the code does not start with the current component ID,
            // the remaining text fails to convert, or the input is null, since StartsWith on null
            // throws and the catch absorbs it.
            long _FeatureSet = 0;
            try
            {
                string CodeAppID = GetComponentIDEncode();
                if (FeatureSetCode.StartsWith(CodeAppID))
                {
                    // Because StartsWith already held, IndexOf finds the prefix at 0, so Posicao
                    // equals the prefix length and Remove strips exactly the prefix; with a
                    // 4-character prefix, "ABCDXY" leaves "XY" for base-26 decoding.
                    int Posicao = FeatureSetCode.IndexOf(CodeAppID) + CodeAppID.Length;
                    _FeatureSet = ApplicationServicesEncodeDecodeHelper.FromBase26ToBase10(FeatureSetCode.Remove(0, Posicao));
                }
                else
                {
                    _FeatureSet = 0;
                }
            }
            catch
            {
                _FeatureSet = 0;
            }
            return _FeatureSet;
        }

        private static string GetComponentIDEncode()
        {
            // Reads the component ID afresh on every call; the feature-set prefix is whatever this
            // returns at the moment of encoding or decoding.
            return ApplicationServicesHardwareIDHelper.GenerateComponentID();
        }

        /// <summary>
        /// Passes CheckDays as true, so a level-7 trial license also needs at least one full
        /// remaining day.
        /// </summary>
        public static bool VerifyRegisterLicenseLocal(ApplicationInformation AppInfo)
        {
            return VerifyRegisterLicenseLocal(AppInfo, true);
        }

        public static bool VerifyRegisterLicenseLocal(ApplicationInformation AppInfo, bool CheckDays)
        {
            try
            {
                // Only the exact, case-sensitive activation code "Trial License" goes on; any
                // other value, null included, returns false. VerifyLicenseLocal applies the
                // opposite test, so a license passes at most one of the two methods.
                if (AppInfo.ActivationCode != "Trial License")
                {
                    return false;
                }
                else
                {
                    // The level letter at decoded index 19 picks the case; each level repeats the
                    // checks of the level below and adds one new check that runs first, so a
                    // failure there skips the rest. Levels outside 1 to 7 fall to default and
                    // return false.
                    switch (GetLicenseCodeLevel(AppInfo))
                    {
                        // Level 1 only needs the raw code to be 24 characters long and the overall
                        // checksum at index 18 to match.
                        case 1:
                            if (VerifyLicenseLength(AppInfo.LicenseCode))
                            {
                                if (VerifyLicenseChecksum(AppInfo))
                                {
                                    return true;
                                }
                            }
                            return false;
                        // Level 2 adds the customer code checksum at decoded index 14.
                        case 2:
                            if (VerifyCustomerCodeCheckSum(AppInfo))
                            {
                                if (VerifyLicenseLength(AppInfo.LicenseCode))
                                {
                                    if (VerifyLicenseChecksum(AppInfo))
                                    {
                                        return true;
                                    }
                                }
                            }
                            return false;
                        // Level 3 adds the feature-set checksum at index 15, which a FeatureSet of
                        // "0" passes without decoding.
                        case 3:
                            if (VerifyFeatureSetCheckSum(AppInfo))
                            {
                                if (VerifyCustomerCodeCheckSum(AppInfo))
                                {
                                    if (VerifyLicenseLength(AppInfo.LicenseCode))
                                    {
                                        if (VerifyLicenseChecksum(AppInfo))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            return false;
                        // Level 4 adds the AppCode checksum at index 16.
                        case 4:
                            if (VerifyAppCodeCheckSum(AppInfo))
                            {
                                if (VerifyFeatureSetCheckSum(AppInfo))
                                {
                                    if (VerifyCustomerCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyLicenseLength(AppInfo.LicenseCode))
                                        {
                                            if (VerifyLicenseChecksum(AppInfo))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        // Level 5 adds the activation code checksum at index 17; on this path it
                        // is the checksum of the literal "Trial License" itself.
                        case 5:
                            if (VerifyActCodeCheckSum(AppInfo))
                            {
                                if (VerifyAppCodeCheckSum(AppInfo))
                                {
                                    if (VerifyFeatureSetCheckSum(AppInfo))
                                    {
                                        if (VerifyCustomerCodeCheckSum(AppInfo))
                                        {
                                            if (VerifyLicenseLength(AppInfo.LicenseCode))
                                            {
                                                if (VerifyLicenseChecksum(AppInfo))
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        // Level 6 adds the component ID check against decoded indices 0 to 7,
                        // which is skipped when AltHardwareID is not empty.
                        case 6:
                            if (VerifyHardwareID(AppInfo))
                            {
                                if (VerifyActCodeCheckSum(AppInfo))
                                {
                                    if (VerifyAppCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyFeatureSetCheckSum(AppInfo))
                                        {
                                            if (VerifyCustomerCodeCheckSum(AppInfo))
                                            {
                                                if (VerifyLicenseLength(AppInfo.LicenseCode))
                                                {
                                                    if (VerifyLicenseChecksum(AppInfo))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        case 7:
                            // Level 7 adds an expiry test first. With CheckDays false the ||
                            // short-circuits and RemainingDays is never called; otherwise at least
                            // one whole day must remain, so 0.9 days left truncates to 0 and
                            // fails.
                            if (!CheckDays || RemainingDays(AppInfo) > 0)
                            {
                                if (VerifyHardwareID(AppInfo))
                                {
                                    if (VerifyActCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyAppCodeCheckSum(AppInfo))
                                        {
                                            if (VerifyFeatureSetCheckSum(AppInfo))
                                            {
                                                if (VerifyCustomerCodeCheckSum(AppInfo))
                                                {
                                                    if (VerifyLicenseLength(AppInfo.LicenseCode))
                                                    {
                                                        if (VerifyLicenseChecksum(AppInfo))
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        default:
                            return false;
                    }
                }
            }
            catch
            {
                // Any exception, such as a null LicenseCode or a decoded text too short for
                // Substring(19, 1), counts as an invalid license.
                return false;
            }
        }

        public static bool VerifyLicenseLocal(ApplicationInformation AppInfo)
        {
            // Passes CheckDays as true, so level-7 licenses are rejected once fewer than one full
            // day remains.
            return VerifyLicenseLocal(AppInfo, true);
        }

        /// <summary>
        /// Verifies a non-trial license locally.
        /// </summary>
        /// <param name="AppInfo"></param>
        /// <param name="CheckDays">This parameter defines if the System has to check for the Remaining Days of the license. If the remaining days are not greater than zero, the Function will return false</param>
        /// <returns></returns>
        public static bool VerifyLicenseLocal(ApplicationInformation AppInfo, bool CheckDays)
        {
            try
            {
                // Trial activation codes are rejected here; they go through
                // VerifyRegisterLicenseLocal instead, whose null handling differs, since a null
                // code continues on this path.
                if (AppInfo.ActivationCode == "Trial License")
                {
                    return false;
                }
                else
                {
                    // Same level ladder as the trial method, check for check, so the two methods
                    // stay equivalent only if both are edited together.
                    switch (GetLicenseCodeLevel(AppInfo))
                    {
                        case 1:
                            if (VerifyLicenseLength(AppInfo.LicenseCode))
                            {
                                if (VerifyLicenseChecksum(AppInfo))
                                {
                                    return true;
                                }
                            }
                            return false;
                        case 2:
                            if (VerifyCustomerCodeCheckSum(AppInfo))
                            {
                                if (VerifyLicenseLength(AppInfo.LicenseCode))
                                {
                                    if (VerifyLicenseChecksum(AppInfo))
                                    {
                                        return true;
                                    }
                                }
                            }
                            return false;
                        case 3:
                            if (VerifyFeatureSetCheckSum(AppInfo))
                            {
                                if (VerifyCustomerCodeCheckSum(AppInfo))
                                {
                                    if (VerifyLicenseLength(AppInfo.LicenseCode))
                                    {
                                        if (VerifyLicenseChecksum(AppInfo))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            return false;
                        case 4:
                            if (VerifyAppCodeCheckSum(AppInfo))
                            {
                                if (VerifyFeatureSetCheckSum(AppInfo))
                                {
                                    if (VerifyCustomerCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyLicenseLength(AppInfo.LicenseCode))
                                        {
                                            if (VerifyLicenseChecksum(AppInfo))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        case 5:
                            if (VerifyActCodeCheckSum(AppInfo))
                            {
                                if (VerifyAppCodeCheckSum(AppInfo))
                                {
                                    if (VerifyFeatureSetCheckSum(AppInfo))
                                    {
                                        if (VerifyCustomerCodeCheckSum(AppInfo))
                                        {
                                            if (VerifyLicenseLength(AppInfo.LicenseCode))
                                            {
                                                if (VerifyLicenseChecksum(AppInfo))
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        case 6:
                            if (VerifyHardwareID(AppInfo))
                            {
                                if (VerifyActCodeCheckSum(AppInfo))
                                {
                                    if (VerifyAppCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyFeatureSetCheckSum(AppInfo))
                                        {
                                            if (VerifyCustomerCodeCheckSum(AppInfo))
                                            {
                                                if (VerifyLicenseLength(AppInfo.LicenseCode))
                                                {
                                                    if (VerifyLicenseChecksum(AppInfo))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        case 7:
                            // The date test runs before the component ID and checksum tests; when
                            // CheckDays is false the short-circuit skips RemainingDays entirely.
                            if (!CheckDays || RemainingDays(AppInfo) > 0)
                            {
                                if (VerifyHardwareID(AppInfo))
                                {
                                    if (VerifyActCodeCheckSum(AppInfo))
                                    {
                                        if (VerifyAppCodeCheckSum(AppInfo))
                                        {
                                            if (VerifyFeatureSetCheckSum(AppInfo))
                                            {
                                                if (VerifyCustomerCodeCheckSum(AppInfo))
                                                {
                                                    if (VerifyLicenseLength(AppInfo.LicenseCode))
                                                    {
                                                        if (VerifyLicenseChecksum(AppInfo))
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                // As in the trial method, decoding or substring failures become false instead of
                // propagating to the caller.
                return false;
            }
        }

        private static int GetLicenseCodeLevel(ApplicationInformation AppInfo)
        {
            // 64 is one below the character code of 'A', so level letters map as 'A' to 1, 'B' to
            // 2, up to 'G' to 7.
            int LiteralMaiusculaOffSet = 64;
            // char.Parse needs exactly one character, which Substring(19, 1) gives; if the decoded
            // text is 19 characters or shorter, Substring throws and the caller's catch returns
            // false. Example: 'E' at index 19 gives 69 - 64 = 5.
            return Convert.ToInt32(char.Parse(ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo)).Substring(19, 1))) - LiteralMaiusculaOffSet;
        }

        private static bool VerifyLicenseLength(string LicenseCode)
        {
            // Counts the raw code with its dashes, while every other check strips dashes before
            // decoding, so dashes count toward the 24.
            if (LicenseCode.Length == 24)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool VerifyCustomerCodeCheckSum(ApplicationInformation AppInfo)
        {
            string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
            // The helper's checksum is shifted by 65 so that 0 becomes 'A', then compared as a
            // one-character string with decoded index 14; a checksum of 3 must match 'D'.
            if (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(AppInfo.CustomerCode, 25) + 65), 1) == DecodedLicense.Substring(14, 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool VerifyFeatureSetCheckSum(ApplicationInformation AppInfo)
        {
            // A FeatureSet of exactly "0" passes without decoding; any other string, even "00", is
            // checked, and unlike the customer and AppCode checks this one uses CheckSumMulti.
            if (AppInfo.FeatureSet == "0")
            {
                return true;
            }
            else
            {
                string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
                if (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(AppInfo.FeatureSet, 25) + 65), 1) == DecodedLicense.Substring(15, 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private static bool VerifyAppCodeCheckSum(ApplicationInformation AppInfo)
        {
            string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
            // Same letter comparison as the customer check, with CheckSumAdd over AppInfo.AppCode
            // compared against index 16.
            if (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(AppInfo.AppCode, 25) + 65), 1) == DecodedLicense.Substring(16, 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool VerifyActCodeCheckSum(ApplicationInformation AppInfo)
        {
            string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
            // Uses CheckSumMulti over the activation code and compares the letter with index 17.
            if (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(AppInfo.ActivationCode, 25) + 65), 1) == DecodedLicense.Substring(17, 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int RemainingDays(ApplicationInformation AppInfo)
        {

            try
            {
                // The end date is read only after the overall checksum matches; a mismatch or any
                // exception while decoding returns 0, which level 7 treats as no days left.
                if (VerifyLicenseChecksum(AppInfo))
                {
                    // Decoded indices 8 to 13 hold the six characters of the end date, measured
                    // against local time from DateTime.Now.
                    DateTime FinalDate = ApplicationServicesEncodeDecodeHelper.DecodeDate(ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo)).Substring(8, 6));
                    TimeSpan Remaining = FinalDate.Subtract(DateTime.Now);

                    // The cast truncates toward zero: 2.7 days gives 2, and an end date half a day
                    // in the past gives 0, so negative values appear only once a full day has
                    // passed.
                    return (int)Remaining.TotalDays;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        private static bool VerifyLicenseChecksum(ApplicationInformation AppInfo)
        {
            string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
            // The decoded text must be exactly 20 characters, indices 0 to 19, before index 18 is
            // read; any other length returns false.
            if (DecodedLicense.Length == 20)
            {
                // The checksum is computed over indices 0 to 17 only, so the level letter at index
                // 19 is outside it.
                if (new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumMulti(DecodedLicense.Substring(0, 18), 25) + 65), 1) == DecodedLicense.Substring(18, 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private static bool VerifyHardwareID(ApplicationInformation AppInfo)
        {
            // A non-empty AltHardwareID returns true before any decoding, so the license's
            // component ID is not compared then; a null AltHardwareID is also unequal to
            // string.Empty and returns true.
            if (AppInfo.AltHardwareID != string.Empty)
            {
                return true;
            }

            string DecodedLicense = ApplicationServicesEncodeDecodeHelper.DecodeMatrix(AppInfo.LicenseCode.Replace("-", ""), GetLicenseCodeMatrix(AppInfo));
            // Passes decoded indices 0 to 7, with any dashes removed, to ValidateComponentID.
            if (ApplicationServicesHardwareIDHelper.ValidateComponentID(DecodedLicense.Substring(0, 8).Replace("-", "")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static string CreateLicenseCodeCheckSum(string LicenseCode)
        {
            // Strips dashes first; at least 18 characters must remain or Substring throws, and
            // nothing in this method catches it.
            LicenseCode = LicenseCode.Replace("-", "");

            string LicenseCodeUpper = LicenseCode;
            // Splits indices 0 to 8 and 9 to 17 into two groups of nine; any characters after
            // index 17 are ignored.
            string GroupUpper = LicenseCodeUpper.Substring(0, 9);
            string GroupLower = LicenseCodeUpper.Substring(9, 9);

            // Returns two letters, one CheckSumAdd per group, each shifted by 65 so that a
            // checksum of 0 becomes 'A'.
            return new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(GroupUpper, 25) + 65), 1) + new string((char)(ApplicationServicesEncodeDecodeHelper.CheckSumAdd(GroupLower, 25) + 65), 1);
        }

        #endregion

    }
}
