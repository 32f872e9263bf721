/*
 * Declares storage of prints keyed by their string Id, plus an enumerator over the stored prints.
 */
#pragma warning disable 1591

using System.Collections.Generic;

namespace Ixvivik.RaldeTra.Fingerprint
{
	public interface IFingerprintStore
	{
		bool SaveFingerprint(IFingerprint Fingerprint);

		IFingerprint GetFingerprint(string Id);

		bool DeleteFingerprint(string Id);

		bool FingerprintExists(string Id);

		IEnumerator<IFingerprint> GetFingerprintsEnumerator();
	}
}
