using Futronic.SDKHelper;

namespace Ixvivik.RaldeTra.Fingerprint.Futronic
{
    /// <summary>
    /// Template versions of the reader SDK, as the config stores them.
    /// </summary>
    public static class SDKVersions
    {
        public const int SDKVersion4x = (int)VersionCompatible.ftr_version_current;
    }
}
