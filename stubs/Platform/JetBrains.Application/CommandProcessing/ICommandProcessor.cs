// Stand-in for the IDE platform's command processing (JetBrains.Application.CommandProcessing.ICommandProcessor): runs
// work before the user's current command (a keystroke, an action) finishes.
using System;

namespace JetBrains.Application.CommandProcessing
{
  public interface ICommandProcessor
  {
    void ExecuteBeforeCurrentCommandFinished(Action action);
  }
}
