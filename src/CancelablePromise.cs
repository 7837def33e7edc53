/*
 * Promise that ends with a flag telling callbacks whether it was cancelled; consumers ask for
 * cancellation with Cancel, while the Invokable side reports the end.
 */
using UnityEngine;

public class CancelablePromise : Promise {
    public class Invokable : CancelablePromise {
        /// <summary>
        /// Callbacks are cleared after being invoked, so each registered callback runs once per
        /// raise.
        /// </summary>
        public void RaiseDidEnd(bool wasCancelled) { isEnded = true; if (didEnd != null) { didEnd(wasCancelled); } didEnd = null; }
    }
    public delegate void DidEndDelegate(bool wasCancelled);

    private DidEndDelegate didEnd;
    private bool isEnded;
    private bool isCancelling;
    public CancelablePromise DidEnd(DidEndDelegate callback) { didEnd += callback; return this; }
    public bool IsEnded { get { return isEnded; } }
    public bool IsCancelling { get { return isCancelling; } }
    public void Cancel() {
        // Repeated calls return here, so DidBeginCancelling runs at most once; a promise that
        // already ended is still marked cancelling but skips the hook.
        if (isCancelling) { return; }
        isCancelling = true;
        if (isEnded) { return; }
        DidBeginCancelling();
    }
    protected virtual void DidBeginCancelling() {}
    public static bool IsRunning(CancelablePromise promise) { return promise != null && !promise.isEnded; }
    /// <summary>
    /// Cancels whatever unfinished promise occupies slot, then stores the new promise there and
    /// returns it.
    /// </summary>
    public static CancelablePromise UseSlot<SlotTy, PromiseTy>(ref SlotTy slot, PromiseTy promise) where SlotTy : CancelablePromise
                                                                                                   where PromiseTy : SlotTy {
        if (IsRunning(slot)) { Cancel(slot); }
        slot = promise;
        return promise;
    }
    public static void Cancel(CancelablePromise promise) { if (promise != null) { promise.Cancel(); } }
}
