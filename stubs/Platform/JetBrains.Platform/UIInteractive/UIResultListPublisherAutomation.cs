// Stand-in for the IDE's result-list publishing (JetBrains.Platform.UIInteractive.Ide.ResultList): a view that
// publishes its result list to the result-list manager while it lives, the signal that one of its items was opened,
// and the binding of that to a WinForms control (the list is current while the control has the focus).
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.ResultList;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.Lifetimes;

namespace JetBrains.Platform.UIInteractive.Ide.ResultList
{
  public class UIResultListPublisherAutomation
  {
    public UIResultListPublisherAutomation(Lifetime lifetime, ResultListManager resultListManager, IResultListHandler handler)
    {
      Lifetime = lifetime;
      ResultListManager = resultListManager;
      Handler = handler;
    }

    public Lifetime Lifetime { get; }
    public ResultListManager ResultListManager { get; }
    public IResultListHandler Handler { get; }
    public SimpleSignal ItemExecuted { get; } = new SimpleSignal("UIResultListPublisherAutomation.ItemExecuted");
  }

  public static class UIResultListPublisherBehavior
  {
    /// <summary>The handler is published when the control (or the panel's hosting control) gets the focus and when an
    /// item is opened.</summary>
    public static void BindToWinForms(Lifetime lifetime, UIResultListPublisherAutomation automation, object owner,
      IWindowsHookManager hookManager, IUIApplication environment)
    {
      var control = owner as Control ?? ((JetBrains.IDE.TreeBrowser.TreeModelBrowserPanelImpl) owner).HostingControl;
      void Publish() => automation.ResultListManager.Publish(lifetime, automation.Handler);
      control.GotFocus += (sender, args) => Publish();
      automation.ItemExecuted.Advise(lifetime, Publish);
    }
  }
}
