using System;
using System.IO;
using System.Reflection;
using CalmeTec;
using Xunit;

namespace Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The test assembly serves as the protected library, so the licences below are checked
        /// against its Guid and version.
        /// </summary>
        private static readonly Assembly Protected = typeof(LicenseTests).Assembly;

        [Fact]
        public void VerifyLicenseRefusesAKeyThatIsNotOne()
        {
            foreach (string key in new[] { "YOUR_IXVIVIK_COMMON_LICENSE_KEY", Convert.ToBase64String(new byte[96]) })
            {
                Exception e = Assert.Throws<Exception>(() => LicenseObject.VerifyLicense(key, Protected));
                Assert.Equal("Not a valid Key", e.Message);
            }
        }

        [Fact]
        public void VerifyDetailsChecksExpiryGuidAndVersion()
        {
            LicenseObject Licence(string extra) => new LicenseObject(LicenseTestHelper.LicenseText(Protected, extra), string.Empty);

            // An expiry far in the future, together with an allowed version, passes.
            Assert.True(Licence("<AllowedAssemblyVersion>1.0</AllowedAssemblyVersion><ExpireDate>2999-01-01</ExpireDate>").VerifyDetails(Protected));
            Assert.Equal("The License is Expired",
                Assert.Throws<Exception>(() => Licence("<ExpireDate>2000-01-01</ExpireDate>").VerifyDetails(Protected)).Message);
            Assert.Equal("The Assembly Version is not Allowed",
                Assert.Throws<Exception>(() => Licence("<AllowedAssemblyVersion>2.0</AllowedAssemblyVersion>").VerifyDetails(Protected)).Message);
            // A fresh Guid never matches the test assembly's, so the library is refused.
            LicenseObject otherLibrary = new LicenseObject("<License><ProtectedLibraryGuid>" + Guid.NewGuid() + "</ProtectedLibraryGuid></License>", string.Empty);
            Assert.Equal("The Accessed Assembly is not Allowed",
                Assert.Throws<Exception>(() => otherLibrary.VerifyDetails(Protected)).Message);
        }

        [Fact]
        public void GetLicenseValueIsNullForANameTheLicenceLacks()
        {
            LicenseObject licence = new LicenseObject("<License><CustomerEmail>a@b.c</CustomerEmail></License>", string.Empty);
            // A missing element gives null, not an exception.
            Assert.Null(licence.GetLicenseValue("UIFramework"));
        }

        [Fact]
        public void LicenseConfigsFindAKeyByApplicationAndLibraryInAnyCase()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<LicenseConfigs><LicenseConfig ApplicationName=\"Utilities\" LibraryName=\"TimerManager\">KEY1</LicenseConfig></LicenseConfigs>");
            LicenseConfigs configs = LicenseConfigs.Load(file);
            // Both names match regardless of case. A library with no entry gives null.
            Assert.Equal("KEY1", configs.GetLicenseKey("UTILITIES", "timermanager"));
            Assert.Null(configs.GetLicenseKey("Utilities", "Reports"));
        }
    }
}
