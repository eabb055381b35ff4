// Stand-in for the IDE platform's command processing (JetBrains.Application.CommandProcessing.CommandProcessor):
// plain: there is no command loop, so the work runs at once.
using System;

namespace JetBrains.Application.CommandProcessing
{
  public class CommandProcessor : ICommandProcessor
  {
    public void ExecuteBeforeCurrentCommandFinished(Action action) => action();
  }
}
