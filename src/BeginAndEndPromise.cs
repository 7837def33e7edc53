/*
 * Promise with separate begin and end callbacks: consumers chain DidBegin and DidEnd, and the
 * nested Invokable subclass fires them, leaving them registered after each raise.
 */
using System;

public class BeginAndEndPromise : Promise {
    public class Invokable : BeginAndEndPromise {
        public void RaiseDidBegin() { if (didBegin != null) { didBegin(); } }
        public void RaiseDidEnd() { if (didEnd != null) { didEnd(); } }
    }
    private Action didBegin;
    private Action didEnd;
    public BeginAndEndPromise DidBegin(Action callback) { didBegin += callback; return this; }
    public BeginAndEndPromise DidEnd(Action callback) { didEnd += callback; return this; }
}
