/*
 * Builds a FeatureConfig from every embedded resource whose lowercased name ends in feature.xml,
 * keeping only features whose number appears in the given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Ixvivik.IxvivikCommon.GeneralHelper;

namespace AppTrackerFeatures
{
    public class FeatureConfigHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FeatureConfigHelper));

        public static FeatureConfig GetFeatureConfig(List<long> AvailableBrandFeatures)
        {
            var featureConfig = new FeatureConfig { Features = new Dictionary<FeatureNumber, Feature>() };

            foreach (var resource in typeof(FeatureConfigHelper).Assembly.GetManifestResourceNames())
            {
                if (resource.ToLower().EndsWith("feature.xml"))
                {
                    var feature = XmlHelper.ReadXml(typeof(FeatureConfigHelper).Assembly.GetManifestResourceStream(resource), typeof(Feature)) as Feature;
                    // The list holds raw long values, so the enum is cast for comparison; e.g. a
                    // resource with FeatureNumber 512 is kept only if 512 is in the list.
                    if (AvailableBrandFeatures.Contains((long) feature.FeatureNumber))
                    {
                        featureConfig.Features.Add(feature.FeatureNumber, feature);
                    }
                }
            }

            return featureConfig;
        }
    }
}
