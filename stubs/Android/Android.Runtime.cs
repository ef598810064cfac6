// Stand-in for Mono.Android's Android.Runtime: AndroidEnvironment.UnhandledExceptionRaiser (raised
// by the device for an exception nobody caught on the main thread) and
// ResourceIdManager.UpdateIdValues (nothing to update here), the called members only.
using System;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        internal RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Each handler sees the exception; what a handler throws ends only that handler.</summary>
        internal static void Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            foreach (EventHandler<RaiseThrowableEventArgs> handler in UnhandledExceptionRaiser?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler(null, args);
                }
                catch
                {
                }
            }
        }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
