/*
 * Deserializes XML from a stream or a string into an instance of the given type using
 * XmlSerializer, and the caller casts the result. Both overloads prohibit DTDs and resolve no
 * external resources, so a document with a DOCTYPE throws instead of being expanded.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ixvivik.IxvivikCommon.GeneralHelper
{
    public static class XmlHelper
    {
        public static object ReadXml(Stream XmlStream, Type ObjectType)
        {
            using (XmlReader reader = XmlReader.Create(XmlStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return new XmlSerializer(ObjectType).Deserialize(reader);
            }
        }

        public static object ReadXml(string XmlText, Type ObjectType)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(XmlText), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return new XmlSerializer(ObjectType).Deserialize(reader);
            }
        }
    }
}
