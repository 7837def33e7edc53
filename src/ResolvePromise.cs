/*
 * Promise whose DidResolve callbacks receive a success flag when the Invokable side calls
 * RaiseDidResolve; the callbacks stay registered.
 */
using System;

public class ResolvePromise : Promise {
    public class Invokable : ResolvePromise {
        public void RaiseDidResolve(bool success) { if (didEnd != null) { didEnd(success); } }
    }
    private Action<bool> didEnd;
    public ResolvePromise DidResolve(Action<bool> callback) { didEnd += callback; return this; }
}
