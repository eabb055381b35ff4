/*
 * Shows HTML content and lets the result-list next and previous commands step through the
 * document's links one at a time, navigating to each link's href. A single index holds the current
 * link. That index is reset whenever a new document finishes loading.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.ResultList;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.Browser;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.StackTraces
{
  public class StackTraceViewControl : HtmlViewControl, IResultListHandler
  {
    /// <summary>
    /// Index of the last visited link. A value of -1 means none has been visited yet, so the first
    /// "next" step goes to link 0.
    /// </summary>
    int myCurrentLinkIndex = -1;

    public StackTraceViewControl() : base(Shell.Instance.GetComponent<Application.Interop.NativeHook.IWindowsHookManager>(),
      Application.UI.Actions.ActionManager.ShellComponentsEx.ActionManager(Shell.Instance.Components))
    {

    }

    int LinksCount => Document?.Links.Count ?? 0;

    HtmlElement[] Links => Document?.Links.Cast<HtmlElement>().ToArray() ?? EmptyArray<HtmlElement>.Instance;


    /// <summary>
    /// Returns null when there is no further link, and otherwise an action that advances. With 3
    /// links the index can go -1, 0, 1, 2; at 2 the check 2 &gt;= 3 - 1 holds and null is returned.
    /// </summary>
    Action IResultListHandler.GoToNextLocation(Lifetime lifetimeExec,
      IDataContext context,
      ActionPresentation presentation)
    {
      var linksCount = LinksCount;
      if (myCurrentLinkIndex >= linksCount - 1 || linksCount <= 0)
        return null;

      return () =>
      {
        // Links are read again and the bounds checked again when the action runs, because the
        // document may have changed after the action was handed out.
        var links = Links;
        if (links.Length <= 0 || myCurrentLinkIndex >= links.Length - 1)
          return;

        myCurrentLinkIndex++;
        var link = links[myCurrentLinkIndex].GetAttribute("href");
        // The index advances even when the link has no href, so the next step moves past that
        // link.
        if (!string.IsNullOrEmpty(link))
          Navigate(link);
      };
    }

    Action IResultListHandler.GoToPrevLocation(Lifetime lifetimeExec,
      IDataContext context,
      ActionPresentation presentation)
    {
      // Going back needs an index above 0, so no action is returned from -1 or 0.
      if (myCurrentLinkIndex <= 0 || LinksCount <= 0)
        return null;

      return () =>
      {
        var links = Links;
        if (links.Length <= 0 || myCurrentLinkIndex <= 0)
          return;

        myCurrentLinkIndex--;
        var link = links[myCurrentLinkIndex].GetAttribute("href");
        if (!string.IsNullOrEmpty(link))
          Navigate(link);
      };
    }

    protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
    {
      // Resets the position before the base handling, so navigation in the new page starts before
      // its first link.
      myCurrentLinkIndex = -1;

      base.OnDocumentCompleted(e);
    }
  }
}
