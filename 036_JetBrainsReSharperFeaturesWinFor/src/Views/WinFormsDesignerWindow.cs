/*
 * Hosts a WindowsFormsDesignerSurfaceControl in a WPF window through WindowsFormsHost and forwards
 * surface requests to it. Work arriving before the window loads is held: actions wait in
 * myInitialActions, and builds or reloads subscribe to Loaded. OnLoaded posts the held actions to
 * the dispatcher, after which EnqueueTask posts directly.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using JetBrains.Annotations;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Views.Controls;
using JetBrains.Util;
using AppApplication = System.Windows.Forms.Application;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Views
{
  public class WinFormsDesignerWindow : Window, IPlatformDispatcherProxy
  {
    public readonly WindowsFormsDesignerSurfaceControl DesignerForm;

    [CanBeNull] private ILogger myLogger;
    /// <summary>
    /// Non-null only until OnLoaded runs; null means actions go straight to the dispatcher.
    /// </summary>
    [CanBeNull] private List<Action> myInitialActions = new List<Action>();

    public WinFormsDesignerWindow(IServiceProvider parentProvider)
    {
      var grid = new Grid();
      Content = grid;

      var host = new WindowsFormsHost();
      DesignerForm = new WindowsFormsDesignerSurfaceControl(parentProvider);
      host.Child = DesignerForm;
      grid.Children.Add(host);

      Loaded += OnLoaded;
    }

    public void UpdateLogger(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// After load the action is posted with InvokeAsync, so this returns before it runs.
    /// </summary>
    public void EnqueueTask(Action action)
    {
      if (myInitialActions != null)
      {
        myInitialActions.Add(action);
        myLogger?.Verbose("Action is saved for further execution");
      }
      else
      {
        Dispatcher.InvokeAsync(action);
        myLogger?.Verbose("Action is queued to WinForms dispatcher");
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // For unknown reason, the first, twice earlier queued action blocks the dispatcher in the next loop iteration.
      // To fix it, we need to raise DispatcherThreadIdle event for WinForms application to unblock it
      myLogger?.Verbose("Main form is activated");
      if (myInitialActions == null)
        return;
      // The list is detached before replaying, so each EnqueueTask below sees null and posts its
      // action instead of appending to the list being iterated.
      var initialActions = myInitialActions;
      myInitialActions = null;
      myLogger?.Verbose("Processing initial actions...");
      foreach (var action in initialActions)
      {
        EnqueueTask(action);
      }
      // Exceptions from Application.Idle handlers are logged rather than left to escape the WPF
      // idle event.
      ComponentDispatcher.ThreadIdle += (s, args) =>
      {
        try
        {
          AppApplication.RaiseIdle(args);
        }
        catch (Exception ex)
        {
          myLogger?.Error(ex);
        }
      };
      myLogger?.Verbose("Initial actions are processed");
    }

    /// <summary>
    /// The Loaded handler added here runs after OnLoaded, which the constructor subscribed first.
    /// </summary>
    public void BuildSurface([CanBeNull] CodeCompileUnit designerCompileUnit)
    {
      if (IsLoaded) DesignerForm.BuildSurface(designerCompileUnit);
      else
        Loaded += (sender, args) => DesignerForm.BuildSurface(designerCompileUnit);
    }

    /// <summary>
    /// Calls DisplayControl directly, skipping the InitializeSurface step that BuildSurface runs
    /// first.
    /// </summary>
    public void ReloadSurface([NotNull] CodeCompileUnit designerCompileUnit)
    {
      if (IsLoaded) DesignerForm.DisplayControl(designerCompileUnit);
      else Loaded += (s, a) => DesignerForm.DisplayControl(designerCompileUnit);
    }
  }
}
