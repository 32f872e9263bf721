/*
 * Describes one print: a settable Id and finger, plus read-only quality and template bytes.
 */
#pragma warning disable 1591

namespace Ixvivik.RaldeTra.Fingerprint
{
	public interface IFingerprint
	{
		string Id { get; set; }

		FingerType FingerType { get; set; }

		int Qaulity { get; }

		byte[] TemplateBytes { get; }
	}
}
