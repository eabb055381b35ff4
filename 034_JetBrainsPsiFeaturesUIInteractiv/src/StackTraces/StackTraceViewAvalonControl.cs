/*
 * WPF grid that stacks an action bar above a bordered area. It fills that area with a text control
 * that StackTraceSessionFactory creates under a read lock.
 */
using System.Windows.Controls;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.UI.Extensions;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.StackTraces
{
    public class StackTraceViewAvalonControl : Grid
    {
        internal StackTraceViewAvalonControl(Lifetime lifetime, StackTraceSessionFactory factory, IShellLocks shellLocks,
                                             ResultListManager resultListManager, IActionBarManager actionBarManager, string text)
        {
            // The bar is built from the "StackTraceExplorer.ActionBar" group definition and
            // supplies no extra data rules.
            var bar = actionBarManager.CreateActionBar(lifetime,
                                                       (IActionGroupDef) actionBarManager.ActionManager.Defs.GetActionDefById(
                                                                                                            "StackTraceExplorer.ActionBar"),
                                                       true,
                                                       () => EmptyList<IDataRule>.InstanceList).Control;
            var textControlBorder = new Border();

            // The bar gets a null-sized row, and the border's "*" row takes the remaining height.
            this.AddRowChild(null, bar);
            this.AddRowChild("*", textControlBorder);

            // Session creation needs the read lock, so it runs now or is queued under this
            // lifetime. The border is the parent that hosts the resulting text control.
            shellLocks.ExecuteOrQueueReadLock(lifetime, "Update Content of Stack Trace Explorer",
                                              () => factory.CreateStackTraceSession(textControlBorder, lifetime, text, resultListManager));
        }
    }
}
