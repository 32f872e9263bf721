/*
 * Loads license entries from an XML file and looks up a key by application and library name. Load
 * reads the whole file into memory and deserializes it. The reader prohibits DTDs and has no
 * resolver, so a document with a DOCTYPE throws instead of being parsed. GetLicenseKey then scans
 * the loaded entries in order and returns the key of the first one whose two names match.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;

namespace CalmeTec
{
    [XmlRoot]
    public class LicenseConfigs
    {
        [XmlElement("LicenseConfig")]
        public List<LicenseConfig> LicenseConfigList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseConfigs Load(string FileName)
        {
            using (StreamReader streamReader = new StreamReader(FileName))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(LicenseConfigs));
                var stringReader = new StringReader(streamReader.ReadToEnd());
                // Prohibit makes any DOCTYPE raise an XmlException, and the null resolver keeps
                // external references from being fetched.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                LicenseConfigs licenseConfigs;
                using (var xmlReader = XmlReader.Create(stringReader, readerSettings))
                    licenseConfigs = (LicenseConfigs)xmlSerializer.Deserialize(xmlReader);
                stringReader.Dispose();
                return licenseConfigs;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
		public string GetLicenseKey(string ApplicationName, string LibraryName)
		{
			foreach (var lb in LicenseConfigList)
			{
				// Both sides are lowered before comparing, so "App" matches "app". A null AppName,
				// LibraryName or argument throws NullReferenceException.
				if (lb.AppName.ToLower().CompareTo(ApplicationName.ToLower()) == 0)
					if (lb.LibraryName.ToLower().CompareTo(LibraryName.ToLower()) == 0)
						return lb.Key;
			}
			// Null means no entry matched both names.
			return null;
		}
    }

    /// <summary>
    /// One license entry: two attributes naming the application and library, plus the element's
    /// text as the key.
    /// </summary>
    public class LicenseConfig
    {
        private string _Applicationname;
        private string _Libraryname;
        private string _Keystring;

        [XmlAttribute("ApplicationName")]
        public string AppName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Applicationname;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Applicationname = value;
            }
        }

        [XmlAttribute("LibraryName")]
        public string LibraryName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Libraryname;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Libraryname = value;
            }
        }

        /// <summary>
        /// The element's inner text becomes Key, e.g. &lt;LicenseConfig ApplicationName="A"
        /// LibraryName="B"&gt;k&lt;/LicenseConfig&gt; gives Key "k".
        /// </summary>
        [XmlText]
        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Keystring;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Keystring = value;
            }
        }
    }
}
