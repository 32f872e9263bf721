using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using CalmeTec;

namespace Tests
{
    /// <summary>
    /// Lets a test begin behind a library's licence check: no key exists, so the test builds a
    /// licence for the library from a licence text and puts it into the library's private static
    /// licence field. Only tests do this.
    /// </summary>
    public static class LicenseTestHelper
    {
        public static string LicenseText(Assembly protectedAssembly, string extraElements = "")
        {
            string guid = ((GuidAttribute)protectedAssembly.GetCustomAttributes(typeof(GuidAttribute), true)[0]).Value;
            return "<License><ProtectedLibraryGuid>" + guid + "</ProtectedLibraryGuid>" + extraElements + "</License>";
        }

        public static void BeginBehindLicence(Type libraryType)
        {
            FieldInfo field = libraryType.GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Single(f => f.FieldType == typeof(LicenseObject));
            field.SetValue(null, new LicenseObject(LicenseText(libraryType.Assembly), string.Empty));
        }
    }
}
