/*
 * Shows a busy tooltip with an hourglass while a requirement is being waited on, and removes it
 * when the wait ends. The constructor subscribes to the manager's signal for the component's
 * lifetime. Each Started event defines a new lifetime in a sequential chain, builds a popup
 * context anchored at the caret of the current text control (or at the main window if there is
 * none), and queues the display with a 200 ms delay. Finished ends the current lifetime, which the
 * popup and the queued action are bound to. Any other state is logged and then handled as
 * Finished.
 */
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Handlers;
using JetBrains.Application.UI.ActionSystem.Text;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.StdApplicationUI;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers.Transactions;
using JetBrains.TextControl;
using JetBrains.TextControl.Layout;
using JetBrains.TextControl.TextControlsManagement;
using JetBrains.UI;
using JetBrains.UI.Controls;
using JetBrains.UI.PopupLayout;
using JetBrains.UI.RichText;
using JetBrains.UI.SrcView.Tooltips;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util.Logging;
using System;

namespace JetBrains.Psi.Features.UIInteractive.Core.Actions
{
#pragma warning disable RS0036
  [ShellComponent]
#pragma warning restore RS0036
  public class RequirementsManagerUIHelper
  {
    private readonly IShellLocks myLocks;
    private readonly IMainWindowPopupWindowContext myMainWindowPopupWindowContexts;
    private readonly IUIApplication myUiApp;
    private readonly PopupWindowManager myPopupWindow;
    private readonly TextControlManager myTextControlManager;
    /// <summary>
    /// Each Started defines the next lifetime here and ends the previous one, so only one busy
    /// popup is bound to a live lifetime at a time.
    /// </summary>
    private readonly SequentialLifetimes myTooltipLifetimes;

    public RequirementsManagerUIHelper(Lifetime lifetime, RequirementsManager requirementsManager,
      IMainWindowPopupWindowContext mainWindowPopupWindowContexts,
      IUIApplication uiApplication, PopupWindowManager popupWindowManager,
      TextControlManager textControlManager)
    {
      myMainWindowPopupWindowContexts = mainWindowPopupWindowContexts;
      myUiApp = uiApplication;
      myPopupWindow = popupWindowManager;
      myTextControlManager = textControlManager;
      // The locks come from the UI application, so the delayed queue and the read lock below use
      // the same shell locks.
      myLocks = myUiApp.ShellLocks;
      myTooltipLifetimes = new SequentialLifetimes(lifetime);

      // The subscription lasts as long as the component's lifetime, and every signal is routed to
      // HandleExecutionState.
      requirementsManager.WaitingForRequirementSignal.Advise(lifetime, HandleExecutionState);
    }

    protected virtual void HandleExecutionState(RequirementExecutionStatus args)
    {
      switch (args.ExecutionState)
      {
        case ExecutionState.Started:
          myTooltipLifetimes.DefineNext((definition, lifetime) =>
          {
            // The text control is read once when Started arrives. It is null when no text control
            // is current, and then the main window context is used instead.
            var textControl = myTextControlManager.CurrentFrameTextControl.Value;

            // With a text control, the layouter is replaced so the popup docks above or below the
            // caret.
            var popupWindowContext = 
              textControl == null
                ? myMainWindowPopupWindowContexts.Create(lifetime)
                : textControl.PopupWindowContextFactory.CreatePopupWindowContext(lifetime)
                    .OverrideLayouter(lifetime, lifeTipLay => new DockingLayouter(lifeTipLay,
                      TextControlAnchoringRect.CreateFromCaretStatic(lifeTipLay, textControl, myLocks),
                      Anchoring2D.AnchorTopOrBottom));
            // The display is delayed by 200 ms, and the queued action is tied to this sequential
            // lifetime.
            myLocks.QueueAt(lifetime, "Show Extensible action awaiter UI", TimeSpan.FromMilliseconds(200), () =>
            {
              if (textControl != null)
              {
                // The text control may have been closed during the delay, so nothing is shown
                // against a terminated control.
                if (textControl.Lifetime.IsTerminated)
                  return;
              }

              using (myLocks.UsingReadLock())
              {
                var prez = new PresentableItem(CommonThemedIcons.Hourglass.Id,
                  new RichText("ReSharper is thinking (Esc to cancel)... "));
                var control = WindowlessControl.Create(lifetime, prez, myUiApp.Theming) ;
                var tip = new TipControlView(control, myUiApp.Theming,
                  myUiApp.MainWindow.TryGetActiveWindow()) {Timeout = TimeSpan.FromSeconds(60)};
                // The popup is created under the sequential definition, so ending that lifetime on
                // Finished or on the next Started closes it.
                var defWindow = myPopupWindow.CreatePopupWindow(definition, tip, popupWindowContext);
                defWindow.ShowWindow();
              }
            });
          });
          break;
        case ExecutionState.Finished:
          myTooltipLifetimes.TerminateCurrent();
          break;
        default:
          Logger.LogError("Unexpected ExecutionState: {0}", args);
          // Unknown states fall through to the Finished branch, so any open busy popup is closed.
          goto case ExecutionState.Finished;
      }
    }
  }
}
