// Stand-in for the IDE platform's result lists (JetBrains.Application.ResultList.IResultListHandler): what goes to
// the next or previous result of a list; null when there is none to go to.
using System;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Lifetimes;

namespace JetBrains.Application.ResultList
{
  public interface IResultListHandler
  {
    Action GoToNextLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation);
    Action GoToPrevLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation);
  }
}
