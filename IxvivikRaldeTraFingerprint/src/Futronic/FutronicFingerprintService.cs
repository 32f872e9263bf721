/*
 * Drives a Futronic SDK reader through three operations: enrollment, identification against every
 * stored template, and verification against one stored template. Each operation lives in a
 * "current" SDK object field that is non-null only while it runs. A start method builds that
 * object from Config, attaches handlers and starts it, and it throws if one is already running.
 * SDK callbacks become base-class events, and each completion handler clears the current object
 * before reporting its result. Initialize must run first for anything that saves, looks up or
 * lists templates, since it creates the store.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Futronic.SDKHelper;
using System.Threading;
using System.Drawing;
using Ixvivik.IxvivikCommon.GeneralHelper;
namespace Ixvivik.RaldeTra.Fingerprint.Futronic
{
    public class FutronicFingerprintService : FingerprintService
    {
        /// <summary>
        /// Read from XML in the constructor. It supplies the SDK version, enrollment model
        /// settings, false-accept settings, fake detection and the store settings used by every
        /// operation.
        /// </summary>
        protected FutronicFingerprintServiceConfig Config;
        /// <summary>
        /// Non-null only while an enrollment runs. IsEnrollingFingerprint tests it, and
        /// CancelEnrollFingerprint clears it.
        /// </summary>
        protected FutronicEnrollment CurrentEnrollment = null;
        /// <summary>
        /// Record built during enrollment. Id and finger type are set only when an Id was given,
        /// and the template and quality are set on success.
        /// </summary>
        protected FingerprintData CurrentEnrollmentFingerprint = null;
        protected FutronicIdentification CurrentIndentification = null;
        protected FutronicVerification CurrentVerification = null;
        /// <summary>
        /// Stored record being verified. The fake-source and completion handlers read its Id.
        /// </summary>
        protected IFingerprint CurrentVerificationFingerprint = null;

        /// <summary>
        /// Runs the license check once, before the type is first used. If it throws, the type
        /// cannot be used at all, because the runtime raises a TypeInitializationException.
        /// </summary>
        static FutronicFingerprintService()
        {
            RaldeTraLib.VerifyLicenseDetails();
        }

        /// <summary>
        /// Config is read from ConfigXml, a FutronicFingerprintServiceConfig.
        /// </summary>
        public FutronicFingerprintService(string ConfigXml)
            : base("Futronic", RaldeTraLib.GetVersion())
        {
            Config = (FutronicFingerprintServiceConfig)XmlHelper.ReadXml(ConfigXml, typeof(FutronicFingerprintServiceConfig));
        }

        public override bool Initialize()
        {
            // The store is created here, so verification, identification and saved enrollment all
            // depend on Initialize having run.
            FingprintStore = new FileFingerprintStore(Config.FileFingerprintStoreConfig);

            // A failure to construct the SDK object escapes Initialize as an exception rather than
            // a false return.
            FutronicEnrollment Enrollment = new FutronicEnrollment();
            Enrollment.Dispose();

            return true;
        }

        public override bool DeInitialize()
        {
            // Operations that are still running are not cancelled here. Only the event handlers
            // are cleared.
            ClearEventHandlers();

            return true;
        }

        public override void EnrollFingerprint()
        {
            // With no Id the template is never saved. It is only reported through the completion
            // event.
            DoEnrollAndOptionallySaveFingerprint();
        }

        public override void EnrollAndSaveFingerprint(string Id, FingerType FingerType = FingerType.Any)
        {
            DoEnrollAndOptionallySaveFingerprint(Id, FingerType);
        }

        public override bool IsEnrollingFingerprint()
        {
            return (CurrentEnrollment != null);
        }

        public override bool CancelEnrollFingerprint()
        {
            // Returns false when nothing is running. The field is cleared at once, so a new
            // enrollment can start while the old object is still being disposed on the thread
            // pool.
            bool Reval = false;
            if (CurrentEnrollment != null)
            {
                DisposeInBackground(CurrentEnrollment);
                CurrentEnrollment = null;
                CurrentEnrollmentFingerprint = null;

                Reval = true;
            }
            return Reval;
        }

        public override void IdentifyFingerprint()
        {
            DoIdentifyFingerprint();
        }

        public override bool IsIdentifyingFingerprint()
        {
            return (CurrentIndentification != null);
        }

        public override bool CancelIdentifyFingerprint()
        {
            bool Reval = false;
            if (CurrentIndentification != null)
            {
                DisposeInBackground(CurrentIndentification);
                CurrentIndentification = null;

                Reval = true;
            }
            return Reval;
        }

        public override void VerifiyFingerprint(string VerifyId)
        {
            DoVerifyFingerprint(VerifyId);
        }

        public override bool IsVerifyingFingerprint()
        {
            return (CurrentVerification != null);
        }

        public override bool CancelVerifyFingerprint()
        {
            bool Reval = false;
            if (CurrentVerification != null)
            {
                DisposeInBackground(CurrentVerification);
                CurrentVerification = null;
                CurrentVerificationFingerprint = null;
                Reval = true;
            }
            return Reval;
        }

        /// <summary>
        /// A null Id means capture only: nothing is saved, and the finger type is not recorded.
        /// </summary>
        protected void DoEnrollAndOptionallySaveFingerprint(String Id = null, FingerType FingerType = FingerType.Any)
        {
            if (CurrentEnrollment != null)
                throw new Exception("caanot enroll when an aready existing enrollment object.");

            CurrentEnrollment = new FutronicEnrollment();
            // Config holds plain ints, which are cast to the SDK enums here and for the FAR level
            // below.
            CurrentEnrollment.Version = (VersionCompatible)Config.SDKVersion;
            CurrentEnrollment.MaxModels = Config.NoEnrollementModels;
            // Multi-finger control is switched off only when more than one model is enrolled. For
            // example, with NoEnrollementModels = 1 it stays false even if
            // AllowEnrollMultipleFingers is true, and with 3 models and the permission true it
            // becomes true.
            CurrentEnrollment.MIOTControlOff = (Config.NoEnrollementModels > 1 ? Config.AllowEnrollMultipleFingers : false);
            CurrentEnrollment.FARnLevel = (FarnValues)Config.FARNLevel;
            CurrentEnrollment.FARN = Config.FARNValue;
            // Both fake-detection flags follow the same single setting.
            CurrentEnrollment.FakeDetection = Config.FakeSourceDetection;
            CurrentEnrollment.FFDControl = Config.FakeSourceDetection;
            CurrentEnrollmentFingerprint = new FingerprintData();

            if (Id !=null)
            {
                CurrentEnrollmentFingerprint.Id = Id;
                CurrentEnrollmentFingerprint.FingerType = FingerType;
            }

            // Handlers are attached before Enrollment() starts, so they are in place when the SDK
            // begins reporting.
            CurrentEnrollment.OnPutOn +=new OnPutOnHandler(CurrentEnrollment_OnPutOn);
            CurrentEnrollment.OnTakeOff +=new OnTakeOffHandler(CurrentEnrollment_OnTakeOff);
            CurrentEnrollment.UpdateScreenImage +=new UpdateScreenImageHandler(CurrentEnrollment_UpdateScreenImage);
            CurrentEnrollment.OnFakeSource +=new OnFakeSourceHandler(CurrentEnrollment_OnFakeSource);
            CurrentEnrollment.OnEnrollmentComplete += new OnEnrollmentCompleteHandler(CurrentEnrollment_OnEnrollmentComplete);
            CurrentEnrollment.Enrollment();
        }

        protected void DoIdentifyFingerprint()
        {
            if (CurrentIndentification != null)
                throw new Exception("Cannot perforin identification when an allready existing identification object.");

            CurrentIndentification = new FutronicIdentification();
            CurrentIndentification.Version = (VersionCompatible)Config.SDKVersion;
            CurrentIndentification.FARnLevel = (FarnValues)Config.FARNLevel;
            CurrentIndentification.FARN = Config.FARNValue;
            CurrentIndentification.FakeDetection = Config.FakeSourceDetection;
            CurrentIndentification.FFDControl = Config.FakeSourceDetection;

            CurrentIndentification.OnPutOn += new OnPutOnHandler(CurrentIndentification_OnPutOn);
            CurrentIndentification.OnTakeOff += new OnTakeOffHandler(CurrentIndentification_OnTakeOff);
            CurrentIndentification.UpdateScreenImage += new UpdateScreenImageHandler(CurrentIndentification_UpdateScreenImage);
            CurrentIndentification.OnFakeSource+=new OnFakeSourceHandler(CurrentIndentification_OnFakeSource);
            CurrentIndentification.OnGetBaseTemplateComplete +=new OnGetBaseTemplateCompleteHandler(CurrentIndentification_OnGetBaseTemplateComplete);
            CurrentIndentification.GetBaseTemplate();


        }

        /// <summary>
        /// The stored template is looked up before any SDK object exists. An unknown Id therefore
        /// throws with CurrentVerification still null.
        /// </summary>
        protected void DoVerifyFingerprint(String VerifyId)
        {
            if (CurrentVerification != null)
                throw new Exception("Cannot perform verfication when an allready existing verfication object.");
            

            CurrentVerificationFingerprint = FingprintStore.GetFingerprint(VerifyId);
            if (CurrentVerificationFingerprint==null)
                throw new Exception("Id " + VerifyId + " was not found to be a enrolled fingerprint.");

            // The verification object is built around the stored template bytes that the live
            // finger is compared against.
            CurrentVerification = new FutronicVerification(CurrentVerificationFingerprint.TemplateBytes);
            CurrentVerification.Version = (VersionCompatible)Config.SDKVersion;
            CurrentVerification.FARnLevel = (FarnValues)Config.FARNLevel;
            CurrentVerification.FARN = Config.FARNValue;
            CurrentVerification.FakeDetection = Config.FakeSourceDetection;
            CurrentVerification.FFDControl = Config.FakeSourceDetection;

            CurrentVerification.OnPutOn += new OnPutOnHandler(CurrentVerification_OnPutOn);
            CurrentVerification.OnTakeOff += new OnTakeOffHandler(CurrentVerification_OnTakeOff);
            CurrentVerification.UpdateScreenImage += new UpdateScreenImageHandler(CurrentVerification_UpdateScreenImage);
            CurrentVerification.OnFakeSource += new OnFakeSourceHandler(CurrentVerification_OnFakeSource);
            CurrentVerification.OnVerificationComplete += new OnVerificationCompleteHandler(CurrentVerification_OnVerificationComplete);
            CurrentVerification.Verification();

        }


        /// <summary>
        /// Turns an SDK return code into an error. Device-failure and not-connected codes are first
        /// raised as fatal through the base class. Any non-OK code then throws with the SDK's
        /// message, and an OK code returns quietly.
        /// </summary>
        protected void CheckFutronicSDKResult(int SDKResult)
        {
            String Message = FutronicSdkBase.SdkRetCode2Message(SDKResult);
            if ((SDKResult == FutronicSdkBase.RETCODE_DEVICE_FAILURE) || (SDKResult == FutronicSdkBase.RETCODE_DEVICE_NOT_CONNECTED))
            {
                RaiseFatalException(new Exception(Message));
            }

            if (SDKResult != FutronicSdkBase.RETCODE_OK)
                throw new Exception(Message);
        }

        /// <summary>
        /// Queues Dispose on a thread-pool thread so the caller does not wait for it. Any exception
        /// from Dispose is swallowed.
        /// </summary>
        protected void DisposeInBackground(IDisposable DisposeObject)
        {
            // Run upload finger resources cleanup in background since it might take a bit
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    DisposeObject.Dispose();
                }
                catch
                {
                }
            }, null);

        }

        #region main enrollment handler

        void CurrentEnrollment_OnPutOn(FTR_PROGRESS Progress)
        {
            RaiseEnrollReadyEvent();
        }

        void CurrentEnrollment_OnTakeOff(FTR_PROGRESS Progress)
        {
            RaiseFingerUpEvent();
        }

        /// <summary>
        /// Each image update counts as the finger being down, so finger-down is raised before the
        /// image is passed on.
        /// </summary>
        void CurrentEnrollment_UpdateScreenImage(Bitmap FingerImage)
        {
            RaiseFingerDownEvent();
            RaiseFingerImageAcquired(FingerImage);
        }

        /// <summary>
        /// Reports the enrollment as failed but leaves CurrentEnrollment set. The returned true
        /// goes back to the SDK.
        /// </summary>
        bool CurrentEnrollment_OnFakeSource(FTR_PROGRESS Progress)
        {
            RaiseEnrollComplete(null, new Exception("Impostor finger source(s) detected. not allowed to be enrolled"));
            return true;
        }

        /// <summary>
        /// On success the template and quality are copied and, if an Id was given, saved. On
        /// failure CheckFutronicSDKResult throws for a non-OK code. If the code is OK, nothing
        /// throws and the record is reported without a template.
        /// </summary>
        void CurrentEnrollment_OnEnrollmentComplete(bool Success, int SDKResult)
        {
            try
            {
                if (Success)
                {
                    CurrentEnrollmentFingerprint.TemplateBytes = CurrentEnrollment.Template;
                    CurrentEnrollmentFingerprint.Qaulity = CurrentEnrollment.Quality;

                    if (CurrentEnrollmentFingerprint.Id != null)
                    {
                        // A failed save goes to the catch below, which cancels and reports it
                        // as the one completion.
                        FingprintStore.SaveFingerprint(CurrentEnrollmentFingerprint);
                    }
                }
                else
                {
                    CheckFutronicSDKResult(SDKResult);
                }

                // The clone is taken before cancelling, because cancelling nulls the field.
                // Listeners then get a copy that the service does not share.
                FingerprintData NotifyFingerprint = CloneHelper.DeepCloneReflection<FingerprintData>(CurrentEnrollmentFingerprint);
                // Cancelling before raising lets a listener start a new enrollment from its
                // handler without the guard throwing.
                CancelEnrollFingerprint();

                RaiseEnrollComplete(NotifyFingerprint, null);

            }
            catch (Exception ex)
            {
                CancelEnrollFingerprint();
                RaiseEnrollComplete(null, ex);
            }

        }


        #endregion

        #region indentification event handlers

        void CurrentIndentification_OnPutOn(FTR_PROGRESS Progress)
        {
            RaiseIdentifyReadyEvent();
        }

        void CurrentIndentification_OnTakeOff(FTR_PROGRESS Progress)
        {
            RaiseFingerUpEvent();
        }

        void CurrentIndentification_UpdateScreenImage(Bitmap FingerImage)
        {
            RaiseFingerDownEvent();
            RaiseFingerImageAcquired(FingerImage);
        }

        /// <summary>
        /// Reports failure but leaves CurrentIndentification set. The returned true goes back to
        /// the SDK.
        /// </summary>
        bool CurrentIndentification_OnFakeSource(FTR_PROGRESS Progress)
        {
            RaiseIndentifyComplete(null, new Exception("Impostor finger source(s) detected. not allow to be identified."));
            return true;
        }

        /// <summary>
        /// Builds two parallel lists in store order so that the SDK's matched index maps straight
        /// back to the stored record.
        /// </summary>
        void CurrentIndentification_OnGetBaseTemplateComplete(bool Success, int SDKResult)
        {
            try
            {
                if (Success)
                {
                    IEnumerator<IFingerprint> FingerpintEnum = FingprintStore.GetFingerprintsEnumerator();

                    List<IFingerprint> Fingerprints = new List<IFingerprint>();
                    List<FtrIdentifyRecord> IdentrifyRecordList = new List<FtrIdentifyRecord>();

                    // Every record gets the same key bytes, so a match is found by its position in
                    // the list, not by its key.
                    Byte[] KeyValue = Encoding.UTF8.GetBytes("KeyVal");

                    while (FingerpintEnum.MoveNext())
                    {
                        Fingerprints.Add(FingerpintEnum.Current);
                        IdentrifyRecordList.Add(new FtrIdentifyRecord() { KeyValue = KeyValue, Template = FingerpintEnum.Current.TemplateBytes });
                    }

                    // Starts at -1, so an SDK call that finds no match leaves it negative.
                    int MatchedIndex = -1;

                    int ret = CurrentIndentification.Identification(IdentrifyRecordList.ToArray(), ref MatchedIndex);

                    // A match needs both an OK return code and a non-negative index. A failing
                    // return code is thrown to the catch below; an OK one without a match,
                    // including an empty store, is reported as "no match" with no error.
                    if ((ret == FutronicSdkBase.RETCODE_OK) && (MatchedIndex >=0))
                    {
                        // Cleared before raising, so a listener can start another identification
                        // at once.
                        CancelIdentifyFingerprint();
                        RaiseIndentifyComplete(Fingerprints[MatchedIndex], null);
                    }
                    else
                    {
                        CheckFutronicSDKResult(ret);
                        CancelIdentifyFingerprint();
                        RaiseIndentifyComplete(null, null);
                    }
               }
                else
                {
                    // A non-OK code throws to the catch. An OK code with Success false reports
                    // nothing and leaves CurrentIndentification set.
                    CheckFutronicSDKResult(SDKResult);
                }
            }
            catch (Exception ex)
            {
                CancelIdentifyFingerprint();
                RaiseIndentifyComplete(null, ex);

            }
        }

        #endregion

        #region Verififcaiton eveent handlers

        void CurrentVerification_OnPutOn(FTR_PROGRESS Progress)
        {
            RaiseVerifyReadyEvent();
        }

        void CurrentVerification_OnTakeOff(FTR_PROGRESS Progress)
        {
            RaiseFingerUpEvent();
        }

        void CurrentVerification_UpdateScreenImage(Bitmap FingerImage)
        {
            RaiseFingerDownEvent();
            RaiseFingerImageAcquired(FingerImage);
        }

        bool CurrentVerification_OnFakeSource(FTR_PROGRESS Progress)
        {
            // Reports failure for the stored Id but leaves CurrentVerification set.
            RaiseVerfiyComplete(CurrentVerificationFingerprint.Id, null, new Exception("Impostor finger source(s) detected. not allowed to be verified."));
            return true;
        }

        /// <summary>
        /// The clone is taken before the try block because cancelling nulls the field. A throw from
        /// the clone therefore escapes this handler.
        /// </summary>
        void CurrentVerification_OnVerificationComplete(bool Success, int SDKResult, bool Verified)
        {
            IFingerprint VerifyFingerprint = CloneHelper.DeepCloneReflection<IFingerprint>(CurrentVerificationFingerprint);

            try
            {
                if (Success)
                {
                    CancelVerifyFingerprint();
                    // A completed but unmatched check is reported with a null fingerprint and no
                    // error. A match reports the stored record.
                    if (Verified)
                        RaiseVerfiyComplete(VerifyFingerprint.Id, VerifyFingerprint, null);
                    else
                        RaiseVerfiyComplete(VerifyFingerprint.Id, null, null);
                }
                else
                {
                    CheckFutronicSDKResult(SDKResult);
                }
            }
            catch (Exception ex)
            {
                CancelVerifyFingerprint();
                // Falls back to an empty Id when there was no record to clone.
                RaiseVerfiyComplete( ( VerifyFingerprint != null ? VerifyFingerprint.Id : ""), null, ex);
            }
        }



        #endregion


    }

}
