/*
 * Holds the settings the Futronic service reads from XML: SDK version, enrollment model count and
 * multi-finger permission, false-accept level and value, fake-source detection, and the file store
 * settings.
 */
namespace Ixvivik.RaldeTra.Fingerprint.Futronic
{
    public class FutronicFingerprintServiceConfig
    {

        public int SDKVersion = SDKVersions.SDKVersion4x;

       
        public int NoEnrollementModels = 1;
        public bool AllowEnrollMultipleFingers = false;

     
        public int FARNLevel = FarManagements.FutronicFarNDecidersNormal;
        public int FARNValue = FarManagements.FutronicFarNDefault;

 
        public bool FakeSourceDetection = false;

        public FileFingerprintStoreConfig FileFingerprintStoreConfig = new FileFingerprintStoreConfig();

    }

}
