// Stand-in for the IDE (JetBrains.ReSharper.Feature.Services.Util.IActionInvocator): runs UI work now, or after the
// work that runs now.
using System;

namespace JetBrains.ReSharper.Feature.Services.Util
{
  public interface IActionInvocator
  {
    void ExecuteOrQueue(Action action);
  }
}
