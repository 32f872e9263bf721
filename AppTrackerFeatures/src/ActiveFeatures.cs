/*
 * Holds a list of active feature entries as public fields, each wrapping one FeatureNumber.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppTrackerFeatures
{
    public class ActiveFeatureConfig
    {
        public List<ActiveFeature> ActiveFeatures;
    }

    public class ActiveFeature
    {
        public FeatureNumber FeatureNumber;
    }
}
