// Stand-in for the maker's protocol library (IRdCall, IRdEndpoint, RdCall, RdEndpoint): one side starts a call
// with a request, the other side's handler answers it. A message is a kind (0 request, 1 result, 2 fault,
// 3 cancelled), the call's number and the request or result. Requests are handled on the protocol's scheduler
// (waiting there until a handler is set); results complete the caller's task on the wire's thread, so a caller
// may wait for them on the scheduler's own thread.
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Serialization;
using JetBrains.Util;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Tasks
#else
namespace JetBrains.Rd.Tasks
#endif
{
  public interface IRdCall<TReq, TRes>
  {
    RdTask<TRes> Start(TReq request);
    /// <summary>As Start(request); the result completes the task on the wire's thread whatever scheduler is given.</summary>
    RdTask<TRes> Start(TReq request, IScheduler responseScheduler);
    TRes Sync(TReq request, TimeSpan? timeout = null);
  }

  public interface IRdEndpoint<TReq, TRes>
  {
    void Set(Func<Lifetime, TReq, RdTask<TRes>> handler);
    void Set(Func<TReq, TRes> handler);
  }

  public class RdCall<TReq, TRes> : RdReactiveBase, IRdCall<TReq, TRes>, IRdEndpoint<TReq, TRes>
  {
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(10);

    private readonly object myLock = new object();
    private readonly Dictionary<long, RdTask<TRes>> myCalls = new Dictionary<long, RdTask<TRes>>();
    private readonly List<Action> myWaitingRequests = new List<Action>();
    private Func<Lifetime, TReq, RdTask<TRes>> myHandler;
    private long myNextCall;

    public RdCall(CtxReadDelegate<TReq> readRequest, CtxWriteDelegate<TReq> writeRequest, CtxReadDelegate<TRes> readResponse, CtxWriteDelegate<TRes> writeResponse)
    {
      ReadRequestDelegate = readRequest;
      WriteRequestDelegate = writeRequest;
      ReadResponseDelegate = readResponse;
      WriteResponseDelegate = writeResponse;
    }

    /// <summary>Kept for the generated models: a result that may be null is written by its nullable writer.</summary>
    public bool ValueCanBeNull { get; set; }

    public CtxReadDelegate<TReq> ReadRequestDelegate { get; }
    public CtxWriteDelegate<TReq> WriteRequestDelegate { get; }
    public CtxReadDelegate<TRes> ReadResponseDelegate { get; }
    public CtxWriteDelegate<TRes> WriteResponseDelegate { get; }

    public void Set(Func<Lifetime, TReq, RdTask<TRes>> handler)
    {
      List<Action> waiting;
      lock (myLock)
      {
        myHandler = handler;
        waiting = new List<Action>(myWaitingRequests);
        myWaitingRequests.Clear();
      }
      foreach (var request in waiting)
        request();
    }

    public void Set(Func<TReq, TRes> handler) => Set((lifetime, request) => RdTask<TRes>.Successful(handler(request)));

    public RdTask<TRes> Start(TReq request)
    {
      if (!IsBound) throw new InvalidOperationException($"{GetType().Name} is not bound: can't call it");
      var task = new RdTask<TRes>();
      var call = Interlocked.Increment(ref myNextCall);
      lock (myLock) myCalls[call] = task;
      task.Result.Advise(BindLifetime, _ => { lock (myLock) myCalls.Remove(call); });
      BindLifetime.OnTermination(task.SetCancelled);
      Send(writer =>
      {
        writer.Write((byte) 0);
        writer.Write(call);
        WriteRequestDelegate(SerializationContext, writer, request);
      });
      return task;
    }

    public RdTask<TRes> Start(TReq request, IScheduler responseScheduler) => Start(request);

    public TRes Sync(TReq request, TimeSpan? timeout = null)
    {
      var task = Start(request);
      if (!task.Wait(timeout ?? DefaultTimeout))
        throw new TimeoutException($"No answer to {Location} within {timeout ?? DefaultTimeout}");
      return task.Result.Value.Unwrap();
    }

    public override void OnWireReceived(UnsafeReader reader)
    {
      var kind = reader.ReadByte();
      var call = reader.ReadLong();
      if (kind == 0)
      {
        Schedule(() => HandleRequest(call, ReadRequestDelegate(SerializationContext, reader)));
        return;
      }
      RdTask<TRes> task;
      lock (myLock)
        if (!myCalls.TryGetValue(call, out task)) return;
      if (kind == 1) task.Set(ReadResponseDelegate(SerializationContext, reader));
      else if (kind == 2) task.Set(new RdFault(reader.ReadString(), reader.ReadString()));
      else task.SetCancelled();
    }

    private void HandleRequest(long call, TReq request)
    {
      Func<Lifetime, TReq, RdTask<TRes>> handler;
      lock (myLock)
      {
        handler = myHandler;
        if (handler == null)
        {
          myWaitingRequests.Add(() => Schedule(() => HandleRequest(call, request)));
          return;
        }
      }
      RdTask<TRes> task;
      try
      {
        task = handler(BindLifetime, request);
      }
      catch (Exception e)
      {
        task = RdTask<TRes>.Faulted(e);
      }
      task.Result.Advise(BindLifetime, result =>
      {
        if (result != null) SendResult(call, result);
      });
    }

    private void SendResult(long call, RdTaskResult<TRes> result) => Send(writer =>
    {
      writer.Write((byte) (result.Status == RdTaskStatus.Success ? 1 : result.Status == RdTaskStatus.Faulted ? 2 : 3));
      writer.Write(call);
      if (result.Status == RdTaskStatus.Success)
        WriteResponseDelegate(SerializationContext, writer, result.Result);
      else if (result.Status == RdTaskStatus.Faulted)
      {
        writer.Write(result.Error.GetType().FullName);
        writer.Write(result.Error.Message);
      }
    });

    public override void Print(PrettyPrinter printer) => printer.Print(GetType().Name + " (" + RdId + ")");

    public static RdCall<TReq, TRes> Read(SerializationCtx ctx, UnsafeReader reader, CtxReadDelegate<TReq> readRequest, CtxWriteDelegate<TReq> writeRequest, CtxReadDelegate<TRes> readResponse, CtxWriteDelegate<TRes> writeResponse) =>
      new RdCall<TReq, TRes>(readRequest, writeRequest, readResponse, writeResponse).WithId(RdId.Read(reader));

    public static void Write(SerializationCtx ctx, UnsafeWriter writer, RdCall<TReq, TRes> value) => value.RdId.Write(writer);
  }

  /// <summary>The older name of a call, as seen from the side that answers it.</summary>
  public class RdEndpoint<TReq, TRes> : RdCall<TReq, TRes>
  {
    public RdEndpoint(CtxReadDelegate<TReq> readRequest, CtxWriteDelegate<TReq> writeRequest, CtxReadDelegate<TRes> readResponse, CtxWriteDelegate<TRes> writeResponse)
      : base(readRequest, writeRequest, readResponse, writeResponse)
    {
    }

    public new static RdEndpoint<TReq, TRes> Read(SerializationCtx ctx, UnsafeReader reader, CtxReadDelegate<TReq> readRequest, CtxWriteDelegate<TReq> writeRequest, CtxReadDelegate<TRes> readResponse, CtxWriteDelegate<TRes> writeResponse) =>
      new RdEndpoint<TReq, TRes>(readRequest, writeRequest, readResponse, writeResponse).WithId(RdId.Read(reader));
  }

  public static class RdEndpointEx
  {
    /// <summary>Sets a handler whose exceptions are logged before they go back to the caller as a fault.</summary>
    public static void SetAndLogErrors<TReq, TRes>(this IRdEndpoint<TReq, TRes> endpoint, Func<TReq, TRes> handler, ILogger logger)
    {
      endpoint.Set(request =>
      {
        try
        {
          return handler(request);
        }
        catch (Exception e)
        {
          logger.Error(e);
          throw;
        }
      });
    }
  }
}
