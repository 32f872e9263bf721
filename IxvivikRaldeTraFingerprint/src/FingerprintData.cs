/*
 * Carries one fingerprint record as an IFingerprint: its identifier, finger type, a quality score
 * and the raw template bytes.
 */
using System;

namespace Ixvivik.RaldeTra.Fingerprint
{
    public class FingerprintData : IFingerprint
    {
        public String Id { get; set; }
        public FingerType FingerType { get; set; }
        public int Qaulity { get; set; }
        public Byte[] TemplateBytes { get; set; }
    }
}
