/*
 * Runs operations with a timeout and returns an OperationResult. It raises BusyStateChanged, and
 * AbortAll aborts the operations it manages.
 */
using JetBrains.Util;

using Mono.Debugging.Client.Events;

using System;

namespace Mono.Debugging.Evaluation
{
    public interface IAsyncOperationManager
    {
        OperationResult<TValue> Invoke<TValue>(AsyncOperationBase<TValue> mc, int timeout);

        event EventHandler<BusyStateEventArgs> BusyStateChanged;

        void AbortAll();

        void Dispose();
    }
}
