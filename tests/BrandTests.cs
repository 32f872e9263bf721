/*
 * Checks where BrandHelper finds brand files, each test in a new temporary directory. A file
 * written to disk must be read instead of the embedded resource of the same name, even while a
 * stream of it is open. GetBrandFilename must return the plain file until a Name.Custom.ext
 * variant exists, and the variant after that.
 */
using System.IO;
using AppTrackerBrand;
using Xunit;

namespace Tests
{
    /// <summary>BrandHelper's settings are static and the utilities' start-up sets them too.</summary>
    [Collection(UtilitiesFixture.Collection)]
    public class BrandTests
    {
        private static string NewBrandDirectory()
        {
            // A random name keeps each test's files apart because the settings are static. The
            // trailing separator lets the tests join file names by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "brand" + Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FileOnDiskComesBeforeTheEmbeddedResource()
        {
            string dir = NewBrandDirectory();
            BrandHelper.Initialize("AppTracker", dir);
            string name = BrandHelper.BRAND_CONFIG_PATH + "ApplicationNameConfig.xml";
            Assert.StartsWith("<ApplicationNameConfig>", BrandHelper.GetBrandFileContent(name));
            // Nothing was on disk at the first read, so that text came from the embedded resource.
            File.WriteAllText(dir + name, "<FromDisk/>");
            // Read while a stream of it is still open.
            using (BrandHelper.GetBrandFileStream(name))
                Assert.Equal("<FromDisk/>", BrandHelper.GetBrandFileContent(name));
        }

        [Fact]
        public void GetBrandFilenamePicksTheCustomVariantWhenItExists()
        {
            string dir = NewBrandDirectory();
            BrandHelper.Initialize("AppTracker", dir);
            File.WriteAllText(dir + "Sales.rdl", "");
            Assert.Equal(dir + "Sales.rdl", BrandHelper.GetBrandFilename("Sales.rdl"));
            File.WriteAllText(dir + "Sales.Custom.rdl", "");
            Assert.Equal(dir + "Sales.Custom.rdl", BrandHelper.GetBrandFilename("Sales.rdl"));
        }
    }
}
