/*
 * Lets a synchronous function serve as the handler of an Rd call endpoint.
 */
using JetBrains.Annotations;
using JetBrains.Rd.Tasks;
using JetBrains.Lifetimes;
using System;
using JetBrains.Application.UI.RdControls.UIAutomation;
using JetBrains.Application.UI.RdControls.UIAutomation.Styles;
using JetBrains.DotTrace.Features.Filtration;
using JetBrains.UI.PropertyGrid.RdControls.BoundControl;
using JetBrains.UI.RichText;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.DotTrace.Ide.Rider.Helpers
{
  public static class ConvertersEx
  {
    public static void Reset<TReq,TRes>([NotNull] this RdCall<TReq, TRes> endpoint, [NotNull] Func<TReq, TRes> handler)
    {
      // The lifetime argument is ignored, and each request is answered with an already completed
      // successful task that wraps the handler's return value.
      endpoint.Set((lf, req) => RdTask<TRes>.Successful(handler(req)));
    }
  }
}
