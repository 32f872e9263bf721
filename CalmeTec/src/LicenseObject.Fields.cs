using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CalmeTec
{
    public partial class LicenseObject
    {
        /// <summary>
        /// Reads the licence text, an XML element whose child elements are the licence values
        /// (ApplicationName, ProtectedLibraryGuid, ExpireDate, ...). AttList holds the names
        /// present; absent strings are empty and an absent expiry date is null.
        /// </summary>
        public LicenseObject(string LicenseText, string CoverBaseGuid)
        {
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(LicenseText);

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                    values[node.Name] = node.InnerText.Trim();
            }

            AttList = new List<string>(values.Keys);
            string Value(string name) => values.TryGetValue(name, out string value) ? value : string.Empty;
            _ApplicationName = Value("ApplicationName");
            _UIFramework = Value("UIFramework");
            _ProtectedLibraryGuid = Value("ProtectedLibraryGuid");
            _ModelFramework = Value("ModelFramework");
            _AllowedAssemblyVersion = Value("AllowedAssemblyVersion");
            _Developmentrefix = Value("Developmentrefix");
            _CustomerEmail = Value("CustomerEmail");
            _CustomerCompany = Value("CustomerCompany");
            _CustomerName = Value("CustomerName");
            _ExpireDate = Value("ExpireDate") == string.Empty ? (DateTime?)null
                : DateTime.Parse(Value("ExpireDate"), CultureInfo.InvariantCulture);
        }
    }
}
