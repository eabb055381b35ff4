/*
 * Runs queued actions one at a time, in the order they were queued, on a dedicated thread that
 * lives as long as the given lifetime. Queue adds to a blocking collection bound to that lifetime,
 * and the thread takes and runs each action, logging failures without stopping.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Debugger.Common.Utils;
using JetBrains.Lifetimes;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32
{
    public class DebuggerHelperThreadExecutor
    {
        private readonly Lifetime myLifetime;

        private readonly BlockingCollection<Action> myHelperOperationsQueue;

        [NotNull] private readonly ILogger myLogger = Logger.GetLogger<DebuggerHelperThreadExecutor>();

        public DebuggerHelperThreadExecutor(Lifetime lifetime)
        {
            myLifetime = lifetime;
            
            // The helper thread starts inside the constructor, so actions can be queued as soon as
            // the object exists.
            myHelperOperationsQueue = new BlockingCollection<Action>(new ConcurrentQueue<Action>()).WithLifetime(lifetime);
            StartHelperThread(lifetime);
        }

        public void Queue([NotNull] Action action) => myHelperOperationsQueue.Add(action, myLifetime);

        private void StartHelperThread(Lifetime lifetime)
        {
            new Thread(() =>
            {
                try
                {
                    while (lifetime.IsAlive)
                    {
                        Action action;
                        try
                        {
                            // Take blocks until an action arrives or the lifetime ends. An
                            // ArgumentNullException from it is rethrown as
                            // ObjectDisposedException, so the outer handler treats it as a
                            // graceful stop.
                            action = myHelperOperationsQueue.Take(lifetime);
                        }
                        catch (ArgumentNullException e)
                        {
                            throw new ObjectDisposedException("Take()", e);
                        }

                        try
                        {
                            action.Invoke();
                        }
                        catch (Exception e)
                        {
                            // An exception from one action is logged, and the loop moves on to the
                            // next action.
                            myLogger.Error(e, "Exception on processing helper thread action");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Cancellation or disposal ends the thread quietly; any other exception is
                    // logged as an error and also ends the thread.
                    if (e.IsOperationCanceled() || e is ObjectDisposedException)
                        myLogger.Trace("Helper thread was gracefully interrupted");
                    else
                        myLogger.Error(e, "Unhandled exception in helper thread. Helper thread is terminated");
                }
            })
            {
                Name = "CorDebug helper thread " //prefer not to use JetThread
            }.Start();
        }
    }
}
