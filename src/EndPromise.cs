/*
 * Promise whose Invokable side fires every DidEnd callback each time RaiseDidEnd is called.
 */
using System;

public class EndPromise : Promise {
    public class Invokable : EndPromise {
        public void RaiseDidEnd() { if (didEnd != null) { didEnd(); } }
    }
    private Action didEnd;
    public EndPromise DidEnd(Action callback) { didEnd += callback; return this; }
}
