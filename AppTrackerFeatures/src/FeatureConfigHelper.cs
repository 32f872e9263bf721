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

        /// <summary>
        /// Builds the config from every embedded resource whose name ends in "feature.xml", keeping
        /// only those whose number appears in AvailableBrandFeatures; an empty list yields an empty
        /// dictionary.
        /// </summary>
        public static FeatureConfig GetFeatureConfig(List<long> AvailableBrandFeatures)
        {
            var FC = new FeatureConfig { Features = new Dictionary<FeatureNumber, Feature>() };

            foreach (var resource in typeof(FeatureConfigHelper).Assembly.GetManifestResourceNames())
            {
                // The name match ignores case, so "Calendar.Feature.XML" is loaded too.
                if (resource.ToLower().EndsWith("feature.xml"))
                {
                    var F = XmlHelper.ReadXml(typeof(FeatureConfigHelper).Assembly.GetManifestResourceStream(resource), typeof(Feature)) as Feature;
                    if (AvailableBrandFeatures.Contains((long) F.FeatureNumber))
                    {
                        // Two definitions with the same FeatureNumber make Add throw, aborting the
                        // whole load.
                        FC.Features.Add(F.FeatureNumber, F);
                    }
                }
            }

            return FC;
        }
    }
}
