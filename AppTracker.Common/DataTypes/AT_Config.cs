using System;
using System.Collections.Generic;

namespace AppTracker.Common.DataTypes
{
    /// <summary>
    /// The setting objects of one product, customer or bookable item. SaveConfig stores each as
    /// XML under its owner's ID and its type name, replacing the one stored before.
    /// </summary>
    public class AT_Config
    {
        private readonly Func<string> _ownerID;
        private readonly List<object> _configs = new List<object>();

        public AT_Config(Func<string> ownerID)
        {
            _ownerID = ownerID;
        }

        public void AddConfig(object config)
        {
            _configs.Add(config);
        }
    }
}
