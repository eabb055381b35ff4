/*
 * Abstract base for a bindable session that owns a Shutdown void signal. Subclasses hand the
 * signal in, and it must not be null. Shutdown exposes that same signal object typed as IVoidSink.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public abstract class Session : RdBindableBase
{
  protected readonly RdVoidSignal _Shutdown;
  public IVoidSink Shutdown { get { return _Shutdown;} }
  protected Session(RdVoidSignal shutdown)
  {
    if (shutdown == null) throw new ArgumentNullException("shutdown");
    _Shutdown = shutdown;
  }
  
  /// <summary>
  /// Session is abstract and cannot be built directly, so reading and writing are handed to
  /// Polymorphic&lt;Session&gt; for the concrete subtypes.
  /// </summary>
  public static CtxReadDelegate<Session> Read = Polymorphic<Session>.Read;
  public static CtxWriteDelegate<Session> Write = Polymorphic<Session>.Write;
}
}
