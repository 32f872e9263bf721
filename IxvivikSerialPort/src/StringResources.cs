// Stand-in for this library's hidden string table. By the owner's rule its strings are not
// decoded and no plain text is put in their place: every index gives an empty string.
namespace Ixvivik.SerialPort
{
    internal class StringResources
    {
        internal static string ai4L7ZD4n(int index)
        {
            return string.Empty;
        }
    }
}
