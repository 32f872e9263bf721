/*
 * Reads a properties file once, at construction, into a map of keys to values, and every getter
 * looks keys up in that map. The typed getters build on GetProperty. Booleans match "true"
 * ignoring case, integers are parsed with Convert.ToInt32, and the required forms throw when a key
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixvivik.TimerManager
{
    /// <summary>
    /// Settings read from a properties file: one key=value a line; blank lines and lines starting
    /// with # or ! are skipped. Absent keys read as null, false or 0; the required forms throw.
    /// </summary>
    public class PropertiesConfig
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public PropertiesConfig(string fileName)
        {
            // Each line is trimmed and split at its first '=', so a value may itself contain '='.
            // Both key and value are trimmed, and a repeated key keeps its last value. Lines with
            // no '=' or starting with '=' are skipped, and because equals > 0 is tested first,
            // text[0] is never read on a blank line. Example: "  port = COM3 " gives key "port"
            // and value "COM3".
            foreach (string line in File.ReadAllLines(fileName))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (equals > 0 && text[0] != '#' && text[0] != '!')
                    _properties[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
        }

        public string GetProperty(string key)
        {
            string value;
            return _properties.TryGetValue(key, out value) ? value : null;
        }

        public bool GetBoolean(string key)
        {
            return string.Equals(GetProperty(key), "true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetInt(string key)
        {
            string value = GetProperty(key);
            // An empty value reads as 0, and any other non-numeric text throws FormatException.
            return string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
        }

        public string GetRequiredProperty(string key)
        {
            string value = GetProperty(key);
            // Only a missing key throws here; a key with an empty value is returned.
            if (value == null)
                throw new Exception("Required property " + key + " is missing.");
            return value;
        }

        public int GetRequiredInt(string key)
        {
            return Convert.ToInt32(GetRequiredProperty(key));
        }
    }
}
