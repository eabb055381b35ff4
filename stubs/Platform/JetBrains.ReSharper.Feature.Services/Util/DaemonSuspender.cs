// Stand-in for the IDE's background analysis (DaemonSuspender): plain: counts the suspensions held.
using System;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Util
{
  public class DaemonSuspender : IDaemonSuspender
  {
    public int Suspensions { get; private set; }

    public IDisposable Suspend()
    {
      Suspensions++;
      return Disposable.CreateAction(() => Suspensions--);
    }
  }
}
