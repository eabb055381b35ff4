// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model calls between the front end and the back
// end). Working, within one process: the side that answers sets the handler, the other side starts the call.
using System;
using JetBrains.Core;
using JetBrains.Lifetimes;
using JetBrains.Rd.Tasks;

namespace JetBrains.Rider.Model
{
  public class RdLocalCall<TReq, TRes>
  {
    private Func<Lifetime, TReq, RdTask<TRes>> myHandler;

    public void Set(Func<Lifetime, TReq, RdTask<TRes>> handler) => myHandler = handler;

    public void Set(Func<TReq, TRes> handler) => Set((_, request) => RdTask<TRes>.Successful(handler(request)));

    /// <summary>Answers the request with the handler set; throws when none is.</summary>
    public RdTask<TRes> Start(TReq request) =>
      (myHandler ?? throw new InvalidOperationException("No handler is set for the call"))(Lifetime.Eternal, request);
  }

  public static class RdLocalCallEx
  {
    /// <summary>A call that answers nothing: the handler runs for each request.</summary>
    public static void Set<TReq>(this RdLocalCall<TReq, Unit> call, Action<TReq> handler) =>
      call.Set(request =>
      {
        handler(request);
        return Unit.Instance;
      });
  }
}
