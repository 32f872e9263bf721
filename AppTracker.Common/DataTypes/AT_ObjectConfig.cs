using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AppTracker.Common.DataTypes
{
    /// <summary>
    /// The setting objects of one product, customer or bookable item. SaveConfig stores each as
    /// XML under its owner's ID and its type name, replacing the one stored before.
    /// </summary>
    public class AT_ObjectConfig
    {
        private readonly Func<string> _ownerID;
        private readonly List<object> _configs = new List<object>();

        public AT_ObjectConfig(Func<string> ownerID)
        {
            _ownerID = ownerID;
        }

        public void AddConfig(object config)
        {
            _configs.Add(config);
        }

        public void SaveConfig()
        {
            foreach (object config in _configs)
            {
                StringWriter writer = new StringWriter();
                new XmlSerializer(config.GetType()).Serialize(writer, config);
                AppTrackerDatabaseHelper.Instance.SaveObjectConfig(_ownerID(), config.GetType().Name, writer.ToString());
            }
        }
    }
}
