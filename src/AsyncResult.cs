/*
 * Lets one thread hand a result to another: Complete stores it, signals the wait handle and runs
 * the optional callback, while WaitResult blocks on that handle until then.
 */
using System;
using System.Threading;

namespace Ralralin
{
    /// <summary>
    /// The pending result of an operation that ends later, completed once with its result.
    /// </summary>
    public class AsyncResult : IAsyncResult
    {
        private AsyncCallback callback;
        private ManualResetEvent done = new ManualResetEvent(false);

        public AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public object Result { get; private set; }
        public bool IsCompleted { get; private set; }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return done; }
        }

        /// <summary>
        /// Result and IsCompleted are set before the event is signalled, so a thread woken in
        /// WaitResult reads the final result; the callback runs last, on the completing thread.
        /// </summary>
        public void Complete(object result)
        {
            Result = result;
            IsCompleted = true;
            done.Set();
            if (callback != null)
                callback(this);
        }

        public object WaitResult()
        {
            done.WaitOne();
            return Result;
        }
    }
}
