/*
 * Builds a WPF grid for the stack trace explorer, with an action bar on top and a border below
 * that receives the stack trace session content, showing the text without normalizing it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.ReSharper.Feature.Services.StackTraces;
using JetBrains.UI.Extensions;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.StackTraces
{
  public class StackTraceViewAvalonControlWithoutNormalization : Grid
  {
    internal StackTraceViewAvalonControlWithoutNormalization(Lifetime lifetime,
      JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTraceOptions options, StackTraceSessionFactory factory,
      IShellLocks shellLocks, ResultListManager resultListManager, IActionBarManager actionBarManager, string text)
    {
      // Creates the action bar from the registered action group definition. The data rule provider
      // returns an empty list, so the bar gets no extra data rules.
      var ctrl = actionBarManager
        .CreateActionBar(lifetime, (IActionGroupDef) actionBarManager.ActionManager.Defs.GetActionDefById("StackTraceExplorer.ActionBar"),
          true,
          () => EmptyList<IDataRule>.InstanceList).Control;

      var textControlBorder = new Border();

      this.AddRowChild(null, ctrl);
      // The border row is sized "*", so it takes the space left after the action bar row.
      this.AddRowChild("*", textControlBorder);

      // The session is built under a read lock that runs now or is queued, so the border can stay
      // empty until the lock is granted. The session shares the control's lifetime.
      shellLocks.ExecuteOrQueueReadLock(lifetime, "Update Content of Stack Trace Explorer", () => { factory.CreateStackTraceSessionWithoutNormalization(textControlBorder, lifetime, text, options.WrapLines, resultListManager); });
    }
  }
}
