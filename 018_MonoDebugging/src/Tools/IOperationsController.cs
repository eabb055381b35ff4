/*
 * Runs each cancellable debugger operation under a cookie that carries the cancellation token in
 * force when the cookie was made. Disposing the cookie records whether the operation finished
 * uncancelled and removes it from the running list. CancelAll cancels the current token source
 * under the controller's lock and installs a new one, so only operations that already hold the old
 * token see the cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;

namespace Mono.Debugging.Tools
{
  /// <summary>
  /// Long debugger operations (reading frames, evaluating) that the user can cancel: each runs under a cookie whose
  /// token is cancelled by CancelAll.
  /// </summary>
  public interface IOperationsController
  {
    [NotNull] OperationCookie GetCancellationCookie([NotNull] string operationName);

    TResult PerformWithCancellationToken<TResult>([NotNull] Func<CancellationToken, TResult> operation);

    void CancelAll();
  }

  public sealed class OperationCookie : IDisposable
  {
    /// <summary>
    /// Supplied by the controller that made the cookie; it removes the cookie from that
    /// controller's running list.
    /// </summary>
    private readonly Action<OperationCookie> myOnDispose;

    internal OperationCookie([NotNull] string name, CancellationToken token, [NotNull] Action<OperationCookie> onDispose)
    {
      Name = name;
      Token = token;
      myOnDispose = onDispose;
    }

    [NotNull] public string Name { get; }
    public CancellationToken Token { get; }

    /// <summary>The operation ended without being cancelled.</summary>
    public bool Succeed { get; private set; }

    public void Dispose()
    {
      // Computed at disposal, so Succeed stays false until the cookie is disposed and is false
      // whenever cancellation arrived before the end.
      Succeed = !Token.IsCancellationRequested;
      myOnDispose(this);
    }
  }

  public class OperationsController : IOperationsController
  {
    private readonly object myLock = new object();
    private readonly List<OperationCookie> myRunning = new List<OperationCookie>();
    /// <summary>
    /// Replaced on every CancelAll; cookies keep the token of the source that was current when they
    /// were made.
    /// </summary>
    private CancellationTokenSource myCancellation = new CancellationTokenSource();

    public OperationCookie GetCancellationCookie(string operationName)
    {
      lock (myLock)
      {
        // The cookie is built and registered under the lock, so it cannot pick up a token that
        // CancelAll is cancelling and replacing at the same moment.
        var cookie = new OperationCookie(operationName, myCancellation.Token, x =>
        {
          // Takes the lock again because a cookie can be disposed on any thread long after
          // GetCancellationCookie returned.
          lock (myLock) myRunning.Remove(x);
        });
        myRunning.Add(cookie);
        return cookie;
      }
    }

    public TResult PerformWithCancellationToken<TResult>(Func<CancellationToken, TResult> operation)
    {
      // The delegate's method name serves as the operation name; the using block removes the
      // cookie even when the operation throws.
      using (var cookie = GetCancellationCookie(operation.Method.Name))
        return operation(cookie.Token);
    }

    /// <summary>Cancels the running operations; operations started later get a fresh token.</summary>
    public void CancelAll()
    {
      lock (myLock)
      {
        // Cancel first, then swap the source; both steps run under the lock, so a new cookie gets
        // either the cancelled token or the new one, never a half-changed state.
        myCancellation.Cancel();
        myCancellation = new CancellationTokenSource();
      }
    }
  }
}
