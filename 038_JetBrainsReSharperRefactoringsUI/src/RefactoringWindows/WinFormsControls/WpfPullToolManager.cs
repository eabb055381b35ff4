/*
 * Solution component that shows each active pull session in its own tabbed tool window. Show opens
 * a window for every session with root items. Closing a window's lifetime drops that session, and
 * the whole tool ends once none remain. Shutting down clears all sessions and closes every window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Refactorings.PushPullTool;
using JetBrains.ReSharper.Refactorings.PushPullTool.Fixes;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [SolutionComponent]
  public class WpfPullToolManager : PullToolManagerBase
  {
    private readonly ToolWindowClass myToolWindowClass;
    private readonly bool myToolWindowsAllowed;

    public WpfPullToolManager(Lifetime lifetime, ISolution solution, PullWindowDescriptor descriptor,
      ToolWindowManager toolWindowManager, IEnumerable<FixFactory> allFactories)
      : base(lifetime, allFactories)
    {
      myToolWindowClass = toolWindowManager.Classes[descriptor];
      // Windows are opened only when the solution owner is a real one. Otherwise Show does nothing
      // after its empty check.
      myToolWindowsAllowed = solution.GetComponent<ISolutionOwner>().IsRealSolutionOwner;
    }

    public override void Show(PullToolSession extSession)
    {
      // With no sessions there is nothing to show, so everything is torn down at once.
      if (CollectionUtil.IsNullOrEmpty(CurrentSessions))
      {
        TerminateSession();
        return;
      }

      if (myToolWindowsAllowed)
      {
        foreach (var session in myCurrentSessions)
        {
          // Sessions without root items get no window.
          if (!CollectionUtil.IsEmpty(session.RootItems))
          {
            var window = myToolWindowClass.RegisterInstance(myLifetime, configureInstance: (lt, twi) =>
            {
              twi.Title.Value = session.Name;

              // Removing this session when the window's lifetime ends lets the last closed window
              // end the whole tool.
              Action action = () =>
              {
                myCurrentSessions.Remove(session);
                if (CollectionUtil.IsEmpty(myCurrentSessions))
                {
                  TerminateSession();
                }
              };
              twi.Lifetime.AddAction(action);
              return new EitherControl(lt, new PullParameterTreeView(session));
            });
            window.EnsureControlCreated().Show(true);

            // The session ends if the manager's lifetime ends or the frame closes. The frame
            // subscription is limited to the period when both the manager and the window are
            // alive.
            myLifetime.AddAction(TerminateSession);
            ((TabbedToolWindowClass) myToolWindowClass).GetFrame(window).Closed.Advise(
              DataFlow.Lifetimes.CreateIntersection2(myLifetime, window.Lifetime).Lifetime, TerminateSession);
          }
        }

        // If no window was registered, no session is visible, so the state is cleared.
        if (CollectionUtil.IsEmpty(myToolWindowClass.Instances))
        {
          TerminateSession();
        }

        // Any request to close the windows ends every session together.
        myToolWindowClass.QueryCloseInstances.Advise(myLifetime, args =>
        {
          TerminateSession();
        });
      }
    }

    public override void TerminateSession()
    {
      // Sessions are cleared before windows close, so the window-lifetime callbacks find an empty
      // list.
      myCurrentSessions.Clear();
      foreach (var toolWindowInstance in myToolWindowClass.Instances)
        toolWindowInstance.Close();
      myToolWindowClass.Close();
    }
  }
}
