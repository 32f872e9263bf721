/*
 * Checks that FeatureConfigHelper.GetFeatureConfig keeps only the listed features it knows, and
 * that GetFeature gives null for any feature not kept.
 */
using System.Collections.Generic;
using System.Linq;
using AppTrackerFeatures;
using Xunit;

namespace Tests
{
    public class FeatureTests
    {
        [Fact]
        public void CatalogueKeepsExactlyTheListedFeatures()
        {
            // Five numbers go in but four keys come out, and Core is not among them.
            FeatureConfig all = FeatureConfigHelper.GetFeatureConfig(new List<long> { 1024, 8192, 16384, 262144, 1 });
            Assert.Equal(new[] { FeatureNumber.AdvancedReports, FeatureNumber.FingerprintReader, FeatureNumber.TimerManager, FeatureNumber.CallerId },
                all.Features.Keys.OrderBy(n => n).ToArray());
            Assert.Equal("Timer Manager", all.GetFeature(FeatureNumber.TimerManager).Name);
            Assert.Null(all.GetFeature(FeatureNumber.Core));

            FeatureConfig one = FeatureConfigHelper.GetFeatureConfig(new List<long> { 8192 });
            // With 8192 alone, FingerprintReader is the only key.
            Assert.Equal(new[] { FeatureNumber.FingerprintReader }, one.Features.Keys.ToArray());
            Assert.Null(one.GetFeature(FeatureNumber.TimerManager));
        }
    }
}
