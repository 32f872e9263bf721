/*
 * Finds brand files by looking first on disk under BrandFilePath and then falling back to
 * resources embedded in this assembly. Initialize must run before anything else, because every
 * other method builds its paths from the static fields it sets. The image, icon and text helpers
 * all read through GetBrandFileStream. GetBrandFolders combines folder names taken from resource
 * names with the subfolders found on disk. GetBrandFilename returns a ".Custom" variant of a file
 * when one exists on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Drawing;
using log4net;

namespace AppTrackerBrand
{
	public class BrandHelper
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(BrandHelper));
		//Brand Folders
		public static string BrandName;
		public static string BrandFilePath;
		public static string BrandResourcePath;
		public static string BRAND_CONFIG_PATH = "Config\\";
		public static string BRAND_CALENDAR_PATH = "Calendar\\";
		public static string BRAND_IMAGES_PATH = "Images\\";
		public static string BRAND_MARKETING_PATH = "Marketing\\";
		public static string BRAND_REPORTS_PATH = "Reports\\";
		public static string BRAND_THEMES_PATH = "Themes\\";

		/// <summary>
		/// Both paths are joined to file names by plain concatenation, so BrandFilePath needs its
		/// trailing separator. Calling this again replaces the brand for every caller.
		/// </summary>
		public static void Initialize(string BrandName, string BrandFilePath)
		{
			BrandHelper.BrandName = BrandName;
			BrandHelper.BrandFilePath = BrandFilePath;
			BrandHelper.BrandResourcePath = "AppTrackerBrand." + BrandName + ".";
		}

		public static Stream GetBrandFileStream(string BrandFilename)
		{
			string FileSystemPath = BrandHelper.BrandFilePath + BrandFilename;
			if (System.IO.File.Exists(FileSystemPath))
			{
				Logger.Debug("BrandHelper.GetBrandFileStream( " + BrandFilename + "Read from Disk");
				return new System.IO.FileStream(FileSystemPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			}
			else
			{
				try
				{
					// Resource names use dots in place of folders, so with brand "Blue",
					// "Images\Logo.png" becomes "AppTrackerBrand.Blue.Images.Logo.png".
					string ResourcePath = BrandHelper.BrandResourcePath + BrandFilename.Replace("\\", ".");
					return typeof(BrandHelper).Assembly.GetManifestResourceStream(ResourcePath) ?? throw new FileNotFoundException(ResourcePath);
				}
				catch
				{
					// Any failure here, including a missing resource, surfaces as a plain
					// Exception that names the requested file.
					throw new Exception("Failed to get brand file from resource stream for filename: " + BrandFilename);
				}
			}
		}

		public static Image GetBrandFileImage(string BrandImageFilename)
		{
			// The stream stays open because an Image built from a stream reads from it for as long
			// as the image lives.
			return Image.FromStream(BrandHelper.GetBrandFileStream(BrandImageFilename));
		}

		public static Icon GetBrandFileIcon(string BrandIconFilename)
		{
			// The icon is read whole when it is made, so its stream is closed here.
			using (Stream IconStream = BrandHelper.GetBrandFileStream(BrandIconFilename))
			{
				return new Icon(IconStream);
			}
		}

		public static string GetBrandFileContent(string BrandTextFileName)
		{
			StreamReader sr = new StreamReader(BrandHelper.GetBrandFileStream(BrandTextFileName));

			string result = sr.ReadToEnd();

			// Closing the reader also closes the brand stream underneath it.
			sr.Close();
			return result;
		}

		public static String[] GetBrandFolders(string BrandPath, bool IncludeFileSystemFolders)
		{
			Dictionary<string, string> DistinctFolders = new Dictionary<string, string>();


			string FileSystemPath = BrandHelper.BrandFilePath + BrandPath;

			string ResourcePath = BrandHelper.BrandResourcePath + BrandPath.Replace("\\", ".");
			// Matches names that have at least a folder segment and a file segment with an
			// extension after the prefix.
			Regex ResourceFolderRegEx = new Regex("(" + ResourcePath + ")" +
			                                      @"(\w+)(\.)(\w+)(\.)", RegexOptions.IgnoreCase);
			foreach (string resource in typeof(BrandHelper).Assembly.GetManifestResourceNames())
			{
				if (ResourceFolderRegEx.IsMatch(resource))
				{
					// For "AppTrackerBrand.Blue.Themes.Dark.style.xml" under the prefix
					// "AppTrackerBrand.Blue.Themes.", this gives "Dark".
					string RelativePath = resource.Substring(ResourcePath.Length);
					RelativePath = RelativePath.Substring(0, RelativePath.IndexOf("."));
					// Keying by name drops duplicates, including a folder that exists both as a
					// resource and on disk.
					DistinctFolders[RelativePath] = RelativePath;
				}
			}

			if (IncludeFileSystemFolders)
			{
				if (System.IO.Directory.Exists(FileSystemPath))
				{
					foreach (System.String d in System.IO.Directory.GetDirectories(FileSystemPath))
					{
						string RelativePath = d.Substring(d.LastIndexOf("\\") + 1);
						DistinctFolders[RelativePath] = RelativePath;
					}
				}
			}

			return DistinctFolders.Values.ToArray();
		}

		public static String GetBrandFilename(string BrandFilename)
		{
			// For "Config\app.xml", this checks whether "Config\app.Custom.xml" exists.
			if (BrandHelper.IsCustomFilenameAvailable(BrandHelper.BrandFilePath + BrandFilename))
			{
				return BrandHelper.GetCustomFilename(BrandHelper.BrandFilePath + BrandFilename);
			}
			else
			{
				return BrandHelper.BrandFilePath + BrandFilename;
			}
		}

		protected static bool IsCustomFilenameAvailable(String Filename)
		{
			if (System.IO.File.Exists(BrandHelper.GetCustomFilename(Filename)))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		protected static String GetCustomFilename(String Filename)
		{
			// A name with no dot makes LastIndexOf return -1, so Substring throws.
			return Filename.Substring(0, Filename.LastIndexOf(".")) + ".Custom" + System.IO.Path.GetExtension(Filename);
		}
	}
}
