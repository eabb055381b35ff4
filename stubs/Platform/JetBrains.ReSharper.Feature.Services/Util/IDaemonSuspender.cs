// Stand-in for the IDE's background analysis (IDaemonSuspender): suspends the analysis while held, such as while a
// lookup is open.
using System;

namespace JetBrains.ReSharper.Feature.Services.Util
{
  public interface IDaemonSuspender
  {
    IDisposable Suspend();
  }
}
