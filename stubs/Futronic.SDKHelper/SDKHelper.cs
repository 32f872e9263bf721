// Stand-in for the Futronic fingerprint reader SDK (.NET wrapper Futronic.SDKHelper) and the
// reader itself, with only the members that IxvivikRaldeTraFingerprint's FutronicFingerprintService calls. The finger on
// the reader is bytes: FutronicSdkBase.Finger when a test sets it, else the contents of the file
// named by the environment variable FUTRONIC_FINGER_FILE; with neither there is no finger, which
// the reader reports as "device not connected". Each operation runs on a pool thread and raises
// put-on, image and take-off like a reader; a template is the finger's bytes, and two templates
// match when they are equal. No finger here is fake, so OnFakeSource is never raised.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace Futronic.SDKHelper
{
    public struct FTR_PROGRESS
    {
    }

    public struct FtrIdentifyRecord
    {
        public byte[] KeyValue;
        public byte[] Template;
    }

    public enum VersionCompatible
    {
        ftr_version_current = 3
    }

    public enum FarnValues
    {
        farn_normal = 2
    }

    public delegate void OnPutOnHandler(FTR_PROGRESS Progress);
    public delegate void OnTakeOffHandler(FTR_PROGRESS Progress);
    public delegate void UpdateScreenImageHandler(Bitmap Bitmap);
    public delegate bool OnFakeSourceHandler(FTR_PROGRESS Progress);
    public delegate void OnEnrollmentCompleteHandler(bool Success, int RetCode);
    public delegate void OnGetBaseTemplateCompleteHandler(bool Success, int RetCode);
    public delegate void OnVerificationCompleteHandler(bool Success, int RetCode, bool VerificationSuccess);

    public abstract class FutronicSdkBase : IDisposable
    {
        public const int RETCODE_OK = 0;
        public const int RETCODE_DEVICE_NOT_CONNECTED = 202;
        public const int RETCODE_DEVICE_FAILURE = 203;

        /// <summary>
        /// The finger on the reader, set by tests; when null, the file named by
        /// FUTRONIC_FINGER_FILE is the finger, if it exists.
        /// </summary>
        public static byte[] Finger { get; set; }

        private volatile bool Disposed;

        public event OnPutOnHandler OnPutOn;
        public event OnTakeOffHandler OnTakeOff;
        public event UpdateScreenImageHandler UpdateScreenImage;
        public event OnFakeSourceHandler OnFakeSource;

        public VersionCompatible Version { get; set; }
        public FarnValues FARnLevel { get; set; }
        public int FARN { get; set; }
        public bool FakeDetection { get; set; }
        public bool FFDControl { get; set; }

        public static string SdkRetCode2Message(int RetCode)
        {
            switch (RetCode)
            {
                case RETCODE_OK:
                    return "The operation completed.";
                case RETCODE_DEVICE_NOT_CONNECTED:
                    return "The fingerprint reader is not connected.";
                case RETCODE_DEVICE_FAILURE:
                    return "The fingerprint reader failed.";
                default:
                    return "Unknown return code " + RetCode + ".";
            }
        }

        /// <summary>
        /// Stops an operation that is still capturing: it raises no more events.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
        }

        /// <summary>
        /// On a pool thread, takes Frames images of the finger (put-on, image, take-off each),
        /// then hands the captured template, or null when there is no finger, to Done.
        /// </summary>
        protected void Capture(int Frames, Action<byte[]> Done)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                string file = Environment.GetEnvironmentVariable("FUTRONIC_FINGER_FILE");
                byte[] finger = Finger ?? (file != null && File.Exists(file) ? File.ReadAllBytes(file) : null);
                for (int i = 0; finger != null && i < Frames && !Disposed; i++)
                {
                    OnPutOn?.Invoke(new FTR_PROGRESS());
                    UpdateScreenImage?.Invoke(FingerImage(finger));
                    OnTakeOff?.Invoke(new FTR_PROGRESS());
                }
                if (!Disposed)
                    Done(finger);
            });
        }

        protected static int RetCode(byte[] Finger)
        {
            return Finger != null ? RETCODE_OK : RETCODE_DEVICE_NOT_CONNECTED;
        }

        /// <summary>
        /// The finger's bytes as grey pixels, sixteen to a row.
        /// </summary>
        private static Bitmap FingerImage(byte[] Finger)
        {
            Bitmap image = new Bitmap(16, Math.Max(1, (Finger.Length + 15) / 16));
            for (int i = 0; i < Finger.Length; i++)
                image.SetPixel(i % 16, i / 16, Color.FromArgb(Finger[i], Finger[i], Finger[i]));
            return image;
        }
    }

    public class FutronicEnrollment : FutronicSdkBase
    {
        public int MaxModels { get; set; }
        public bool MIOTControlOff { get; set; }
        public byte[] Template { get; private set; }

        /// <summary>
        /// The number of images the template was made from.
        /// </summary>
        public int Quality { get; private set; }

        public event OnEnrollmentCompleteHandler OnEnrollmentComplete;

        public void Enrollment()
        {
            Capture(MaxModels, finger =>
            {
                Template = finger;
                Quality = finger != null ? MaxModels : 0;
                OnEnrollmentComplete?.Invoke(finger != null, RetCode(finger));
            });
        }
    }

    public class FutronicIdentification : FutronicSdkBase
    {
        private byte[] BaseTemplate;

        public event OnGetBaseTemplateCompleteHandler OnGetBaseTemplateComplete;

        public void GetBaseTemplate()
        {
            Capture(1, finger =>
            {
                BaseTemplate = finger;
                OnGetBaseTemplateComplete?.Invoke(finger != null, RetCode(finger));
            });
        }

        /// <summary>
        /// MatchedIndex is the first record whose template equals the captured one, or -1.
        /// </summary>
        public int Identification(FtrIdentifyRecord[] Records, ref int MatchedIndex)
        {
            MatchedIndex = Array.FindIndex(Records, record => record.Template != null && record.Template.SequenceEqual(BaseTemplate));
            return RETCODE_OK;
        }
    }

    public class FutronicVerification : FutronicSdkBase
    {
        private readonly byte[] BaseTemplate;

        public FutronicVerification(byte[] BaseTemplate)
        {
            this.BaseTemplate = BaseTemplate;
        }

        public event OnVerificationCompleteHandler OnVerificationComplete;

        public void Verification()
        {
            Capture(1, finger => OnVerificationComplete?.Invoke(finger != null, RetCode(finger), finger != null && finger.SequenceEqual(BaseTemplate)));
        }
    }
}
