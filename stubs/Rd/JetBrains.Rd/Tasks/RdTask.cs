// Stand-in for the maker's protocol library (RdTask): the result of a call, set once (a value, a fault or a
// cancellation) and awaited by the caller.
using System;
using System.Threading;
using JetBrains.Collections.Viewable;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Tasks
#else
namespace JetBrains.Rd.Tasks
#endif
{
  public enum RdTaskStatus
  {
    Success,
    Canceled,
    Faulted
  }

  /// <summary>An exception thrown by the other side's handler, as its type name and message.</summary>
  public class RdFault : Exception
  {
    public RdFault(string reasonTypeFqn, string reasonMessage) : base(reasonTypeFqn + ": " + reasonMessage)
    {
    }
  }

  public class RdTaskResult<T>
  {
    public RdTaskResult(RdTaskStatus status, T result, Exception error)
    {
      Status = status;
      Result = result;
      Error = error;
    }

    public RdTaskStatus Status { get; }
    public T Result { get; }
    public Exception Error { get; }

    public T Unwrap()
    {
      switch (Status)
      {
        case RdTaskStatus.Success: return Result;
        case RdTaskStatus.Canceled: throw new OperationCanceledException("The call was cancelled");
        default: throw Error;
      }
    }
  }

  public interface IRdTask<T>
  {
    IReadonlyProperty<RdTaskResult<T>> Result { get; }
  }

  public class RdTask<T> : IRdTask<T>
  {
    private readonly ViewableProperty<RdTaskResult<T>> myResult = new ViewableProperty<RdTaskResult<T>>();
    private readonly ManualResetEventSlim myDone = new ManualResetEventSlim();
    private int mySet;

    public IReadonlyProperty<RdTaskResult<T>> Result => myResult;

    /// <summary>Only the first result counts.</summary>
    private void SetResult(RdTaskResult<T> result)
    {
      if (Interlocked.Exchange(ref mySet, 1) != 0) return;
      myResult.Value = result;
      myDone.Set();
    }

    public void Set(T value) => SetResult(new RdTaskResult<T>(RdTaskStatus.Success, value, null));
    public void SetCancelled() => SetResult(new RdTaskResult<T>(RdTaskStatus.Canceled, default(T), null));
    public void Set(Exception error) => SetResult(new RdTaskResult<T>(RdTaskStatus.Faulted, default(T), error));

    public bool Wait(TimeSpan timeout) => myDone.Wait(timeout);

    public static RdTask<T> Successful(T value)
    {
      var task = new RdTask<T>();
      task.Set(value);
      return task;
    }

    public static RdTask<T> Faulted(Exception error)
    {
      var task = new RdTask<T>();
      task.Set(error);
      return task;
    }
  }

  public static class RdTaskEx
  {
    /// <summary>A task that ends as the call does: with its value, its fault or its cancellation.</summary>
    public static System.Threading.Tasks.Task<T> AsTask<T>(this IRdTask<T> task)
    {
      var source = new System.Threading.Tasks.TaskCompletionSource<T>();
      task.Result.Advise(JetBrains.Lifetimes.Lifetime.Eternal, result =>
      {
        if (result == null) return;
        if (result.Status == RdTaskStatus.Success) source.TrySetResult(result.Result);
        else if (result.Status == RdTaskStatus.Faulted) source.TrySetException(result.Error);
        else source.TrySetCanceled();
      });
      return source.Task;
    }

    /// <summary>Answers each call with the task the handler starts: its value, its fault or its cancellation (also when it
    /// fails with an OperationCanceledException).</summary>
    public static void Set<TReq, TRes>(this IRdEndpoint<TReq, TRes> endpoint, Func<JetBrains.Lifetimes.Lifetime, TReq, System.Threading.Tasks.Task<TRes>> handler) =>
      endpoint.Set((lifetime, request) =>
      {
        var result = new RdTask<TRes>();
        handler(lifetime, request).ContinueWith(task =>
        {
          if (task.IsCanceled || task.Exception?.GetBaseException() is OperationCanceledException) result.SetCancelled();
          else if (task.IsFaulted) result.Set(task.Exception.GetBaseException());
          else result.Set(task.Result);
        }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        return result;
      });
  }
}
