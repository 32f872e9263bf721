/*
 * Parses each argument as a feature number, loads the feature config for those numbers and prints
 * one tab-separated line for each number. Numbers the config does not contain are marked as not in
 * the catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppTrackerFeatures;

namespace Examples
{
    /// <summary>Prints the feature catalogue (number, name, description) for the feature numbers given.</summary>
    static class FeaturesExample
    {
        public static int Run(string[] args)
        {
            // A non-numeric argument makes long.Parse throw FormatException before anything is
            // printed.
            List<long> numbers = args.Select(long.Parse).ToList();
            FeatureConfig config = FeatureConfigHelper.GetFeatureConfig(numbers);
            foreach (long number in numbers)
            {
                // A null feature is printed as not in the catalogue instead of stopping the run.
                Feature feature = config.GetFeature((FeatureNumber)number);
                Console.WriteLine(feature == null
                    ? number + "\t(not in the catalogue)"
                    : (long)feature.FeatureNumber + "\t" + feature.Name + "\t" + feature.Description);
            }
            return 0;
        }
    }
}
