using Futronic.SDKHelper;

namespace Ixvivik.RaldeTra.Fingerprint.Futronic
{
    /// <summary>
    /// False accept ratio settings of the reader SDK, as the config stores them.
    /// </summary>
    public static class FarManagements
    {
        public const int FutronicFarNDecidersNormal = (int)FarnValues.farn_normal;

        /// <summary>
        /// The SDK's FAR N for its normal level.
        /// </summary>
        public const int FutronicFarNDefault = 166;
    }
}
