using System;
using System.IO;

namespace AppTrackerCallerIDService
{
  /// <summary>
  /// Reads values from INI files such as AppConfig.ini.
  /// </summary>
  public static class CallerIDIniHelper
  {
    /// <summary>
    /// Returns the value of the key in the section, or an empty string when the file, section or
    /// key is missing. Section and key names are not case sensitive; lines starting with ';' or
    /// '#' are comments.
    /// </summary>
    public static string ReadIniValue(string file, string section, string key)
    {
      if (!File.Exists(file))
        return string.Empty;

      bool inSection = false;
      foreach (string rawLine in File.ReadAllLines(file))
      {
        string line = rawLine.Trim();
        if (line.StartsWith("[") && line.EndsWith("]"))
        {
          inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
        }
        else if (inSection && !line.StartsWith(";") && !line.StartsWith("#") && line.IndexOf('=') > 0)
        {
          string[] parts = line.Split(new[] { '=' }, 2);
          if (parts[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
            return parts[1].Trim();
        }
      }

      return string.Empty;
    }
  }
}
