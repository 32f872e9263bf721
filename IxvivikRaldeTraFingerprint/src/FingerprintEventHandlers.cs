/*
 * Delegate types for the fingerprint service's events. Each complete event carries the fingerprint
 * result with an Exception. FingerprintExample treats a non-null Exception as failure and a null
 * fingerprint as no match.
 */
using System;
using System.Drawing;

namespace Ixvivik.RaldeTra.Fingerprint
{
    public delegate void OnFatalExceptionEventHandler(Exception FatalException);

    public delegate void OnFingerDownEventHandler();

    public delegate void OnFingerUpEventHandler();

    public delegate void OnFingerImageAcquiredEventHandler(Image FingerImage);

    public delegate void OnEnrollReadyEventHandler();

    public delegate void OnEnrollCompleteEventHandler(IFingerprint Fingerprint, Exception Exception);

    public delegate void OnIdentifyReadyEventHandler();

    public delegate void OnIdentifyCompleteEventHandler(IFingerprint Fingerprint, Exception Exception);

    public delegate void OnVerifyReadyEventHandler();

    public delegate void OnVerifyCompleteEventHandler(String VerifyId, IFingerprint VerifyFingerprint, Exception Exception);
}
