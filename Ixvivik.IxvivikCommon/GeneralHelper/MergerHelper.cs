using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ixvivik.IxvivikCommon.GeneralHelper
{
    /// <summary>Merge fields are written {{Name}} in the content.</summary>
    public static class MergerHelper
    {
        private static readonly Regex MergeField = new Regex(@"\{\{(\w+)\}\}");

        /// <summary>Each merge name once, in order of first appearance.</summary>
        public static IList<string> GetMergeNames(string Content)
        {
            return MergeField.Matches(Content).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        /// <summary>
        /// Replaces each merge field with the value of the public property or field of that name
        /// on the first bind object that has one; unknown fields stay as they are.
        /// </summary>
        public static string MergeData(string Content, List<object> BindData)
        {
            return MergeField.Replace(Content, match =>
            {
                string name = match.Groups[1].Value;
                foreach (object data in BindData ?? new List<object>())
                {
                    if (data == null)
                        continue;
                    PropertyInfo property = data.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    if (property != null)
                        return Convert.ToString(property.GetValue(data, null));
                    FieldInfo field = data.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                        return Convert.ToString(field.GetValue(data));
                }
                return match.Value;
            });
        }
    }
}
