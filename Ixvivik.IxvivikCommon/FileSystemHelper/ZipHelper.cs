using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Ixvivik.IxvivikCommon.FileSystemHelper
{
    public static class ZipHelper
    {
        /// <summary>
        /// The text of one entry of the zip in the stream, or null when it has no such entry. The
        /// stream is read from its start and left open.
        /// </summary>
        public static string GetFileContent(Stream ZipStream, string EntryName)
        {
            ZipStream.Position = 0;
            using (ZipArchive archive = new ZipArchive(ZipStream, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = archive.GetEntry(EntryName);
                if (entry == null)
                    return null;
                using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>Creates an empty zip file.</summary>
        public static void CreateZipFile(string ZipFilename)
        {
            using (ZipArchive archive = ZipFile.Open(ZipFilename, ZipArchiveMode.Create))
            {
            }
        }

        /// <summary>Writes one text entry into the zip file, replacing an entry of that name.</summary>
        public static void AddFileContent(string ZipFilename, string EntryName, string Content)
        {
            using (ZipArchive archive = ZipFile.Open(ZipFilename, ZipArchiveMode.Update))
            {
                archive.GetEntry(EntryName)?.Delete();
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(EntryName).Open(), new UTF8Encoding(false)))
                {
                    writer.Write(Content);
                }
            }
        }
    }
}
