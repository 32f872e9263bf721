/*
 * Declares a fingerprint device service that is started and stopped through Initialize and
 * DeInitialize, runs enroll, identify or verify operations, and reports progress and outcomes
 * through its Ready and Complete events.
 */
#pragma warning disable 1591

namespace Ixvivik.RaldeTra.Fingerprint
{
	public interface IFingerprintService
	{
		string Name { get; }

		string Version { get; }

		/// <summary>
		/// Selects whether implementations raise their events on the UI thread.
		/// </summary>
		bool NotifyEventsOnUIThread { get; set; }

		IFingerprintStore FingprintStore { get; set; }

		event OnFatalExceptionEventHandler OnFatalException;

		event OnFingerDownEventHandler OnFingerDown;

		event OnFingerUpEventHandler OnFingerUp;

		event OnFingerImageAcquiredEventHandler OnFingerImageAcquired;

		event OnEnrollReadyEventHandler OnEnrollReady;

		event OnEnrollCompleteEventHandler OnEnrollComplete;

		event OnIdentifyReadyEventHandler OnIdentifyReady;

		event OnIdentifyCompleteEventHandler OnIdentifyComplete;

		event OnVerifyReadyEventHandler OnVerifyReady;

		event OnVerifyCompleteEventHandler OnVerifyComplete;

		bool Initialize();

		bool DeInitialize();

		void EnrollFingerprint();

		/// <summary>
		/// Takes the Id and finger to attach to the enrolled print; the finger defaults to Any.
		/// </summary>
		void EnrollAndSaveFingerprint(string Id, FingerType FingerType = FingerType.Any);

		bool IsEnrollingFingerprint();

		bool CancelEnrollFingerprint();

		void IdentifyFingerprint();

		bool IsIdentifyingFingerprint();

		bool CancelIdentifyFingerprint();

		void VerifiyFingerprint(string VerifyId);

		bool IsVerifyingFingerprint();

		bool CancelVerifyFingerprint();
	}
}
