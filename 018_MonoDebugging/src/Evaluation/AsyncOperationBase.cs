using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
  /// <summary>What a call in the debuggee returned: a value, or the exception object it threw.</summary>
  public class OperationResult<TValue>
  {
    public OperationResult([CanBeNull] TValue result, bool resultIsException)
    {
      Result = result;
      ResultIsException = resultIsException;
    }

    [CanBeNull] public TValue Result { get; }
    [CanBeNull] public TValue Value => Result;
    public bool ResultIsException { get; }

    public void ThrowIfException()
    {
      if (ResultIsException)
        throw new EvaluatorException("The call has thrown an exception in the debuggee");
    }
  }

  /// <summary>
  /// A call in the debuggee that runs asynchronously and can be aborted; aborting may be asked more than once while the
  /// call does not stop.
  /// </summary>
  public abstract class AsyncOperationBase<TValue> : IAsyncOperationBase
  {
    private readonly CancellationTokenSource myCancellation = new CancellationTokenSource();
    private int myAbortCallTimes;

    protected AsyncOperationBase([NotNull] ILogger logger)
    {
      Logger = logger;
    }

    [NotNull] protected ILogger Logger { get; }
    protected CancellationToken Token => myCancellation.Token;
    public abstract string Description { get; }
    public Task RawTask { get; private set; }

    [NotNull]
    public Task<OperationResult<TValue>> InvokeAsync()
    {
      var task = InvokeAsyncImpl();
      RawTask = task;
      return task;
    }

    public void Abort()
    {
      myCancellation.Cancel();
      AbortImpl(Interlocked.Increment(ref myAbortCallTimes));
    }

    [NotNull] protected abstract Task<OperationResult<TValue>> InvokeAsyncImpl();
    protected abstract void AbortImpl(int abortCallTimes);

    public override string ToString() => Description;
  }

  /// <summary>A local the debugger shows besides the frame's own (a return value, an exception).</summary>
  public class AdditionalLocal<TValue>
  {
    public AdditionalLocal([NotNull] string name, [CanBeNull] TValue value, Client.ObjectValueFlags flags = Client.ObjectValueFlags.LocalVariable)
    {
      Name = name;
      Value = value;
      Flags = flags;
    }

    public Client.ObjectValueFlags Flags { get; }

    [NotNull] public string Name { get; }
    [CanBeNull] public TValue Value { get; }
  }
}
