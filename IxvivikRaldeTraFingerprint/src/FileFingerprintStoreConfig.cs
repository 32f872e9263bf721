/*
 * Holds two settings for a file store: a directory, which defaults to the process's current
 * directory at construction, and a comma field separator.
 */
using System.IO;
using System.Xml.Serialization;
using Ixvivik.IxvivikCommon.GeneralHelper;
namespace Ixvivik.RaldeTra.Fingerprint
{
    public class FileFingerprintStoreConfig
    {
        public string FingerprintStoreDirectory = System.IO.Directory.GetCurrentDirectory();
        public string FingerprintStoreFileFieldSeparator = ",";
    }
}
