/*
 * Identifies which finger a print came from; Any leaves it unspecified.
 */
#pragma warning disable 1591

namespace Ixvivik.RaldeTra.Fingerprint
{
	public enum FingerType
	{
		Any,
		LeftThumb,
		LeftIndex,
		LeftMiddle,
		LeftRing,
		LeftLittle,
		RightThumb,
		RightIndex,
		RightMiddle,
		RightRing,
		RightLittle
	}
}
