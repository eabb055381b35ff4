// Stand-in for the IDE's window and tool-window components that the diagram parts call
// (JetBrains.Application.UI.UIAutomation, .PopupLayout, .PersistableDocument, JetBrains.Application.Icons,
// JetBrains.ReSharper.Feature.Services.Diagrams, JetBrains.UI.Controls, the Metro controls): view-model base classes,
// popups anchored to the main window, themed icons, document tabs, tool windows, busy indicators, drag and drop,
// the solutions manager. Plain: they keep what they are given; nothing is shown.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.UIAutomation
{
  /// <summary>The base of view models that WPF templates show.</summary>
  public abstract class AAutomation
  {
  }

  /// <summary>A control that is either WPF or WinForms; here always WPF.</summary>
  public class EitherControl
  {
    public EitherControl(FrameworkElement control)
    {
      Control = control;
    }

    public FrameworkElement Control { get; }
  }
}

namespace JetBrains.Application.UI.PopupLayout
{
  /// <summary>Popups anchored to the IDE's main window.</summary>
  public interface IMainWindowPopupWindowContext
  {
    PopupWindowContextSource Source { get; }
  }
}

namespace JetBrains.Application.UI.PersistableDocument
{
  /// <summary>A document tab's identity.</summary>
  public class PersistableDocument
  {
    public PersistableDocument(string moniker)
    {
      Moniker = moniker;
    }

    public string Moniker { get; }
  }

  public class WindowFrame
  {
    public ISimpleSignal Closed { get; } = new SimpleSignal("Closed");
  }

  /// <summary>A document tab showing a WPF control.</summary>
  public class PersistableView
  {
    public PersistableView(PersistableDocument document, FrameworkElement content)
    {
      Document = document;
      Content = content;
    }

    public PersistableDocument Document { get; }
    public FrameworkElement Content { get; }
    public WindowFrame WindowFrame { get; } = new WindowFrame();
    public bool IsOpen { get; private set; }
    public void Open() => IsOpen = true;
  }

  public class PersistableViewManager
  {
    public PersistableView CreatePersistableView(LifetimeDefinition definition, PersistableDocument document, FrameworkElement content) =>
      new PersistableView(document, content);
  }
}

namespace JetBrains.Application.Icons
{
  public interface IThemedIconManagerRawApi
  {
    ImageSource GetIconImageSource(IconId iconId);
  }

  /// <summary>Turns icon ids into images of the current theme.</summary>
  public interface IThemedIconManager
  {
    IThemedIconManagerRawApi GetRawApi();
  }
}

namespace JetBrains.UI.Controls.TreeGrid.Primitives
{
  /// <summary>The Metro busy indicator: a WPF control that shows work going on.</summary>
  public class MetroBusyIndicatorPresentation : ContentControl
  {
    public bool IsBusy { get; set; }
    public string Text { get; set; }
  }
}

namespace JetBrains.ReSharper.Feature.Services.Diagrams
{
  using JetBrains.Application.UI.UIAutomation;
  using JetBrains.UI.Diagramming.API;

  /// <summary>The tool window that hierarchy views open in.</summary>
  public class HierarchyWindowRegistrar
  {
    public void Show(EitherControl control, string title, IconId icon, Action onClose)
    {
    }
  }

  /// <summary>Shows a services graph in a tool window through the platform's graph viewer.</summary>
  public abstract class ServicesGraphViewerDefault
  {
    public abstract void ShowDiagramInToolwindow(string name, IDiagramGraph graph, Lifetime lifetime);
  }
}

namespace JetBrains.ProjectModel
{
  /// <summary>The icons of project-model elements.</summary>
  public class ProjectModelElementPresentationService
  {
    public IconId GetIcon(IProjectModelElement element) => null;
  }

  /// <summary>The open solutions.</summary>
  public class SolutionsManager
  {
    public JetBrains.DataFlow.IViewable<ISolution> Solutions { get; set; }
  }
}

namespace JetBrains.ProjectModel.DataContext
{
  public static class ProjectModelDataConstants
  {
    public static readonly DataConstant<ISolution> SOLUTION = new DataConstant<ISolution>("SOLUTION");
    public static readonly DataConstant<IProject> PROJECT = new DataConstant<IProject>("PROJECT");
    public static readonly DataConstant<IProjectModelElement[]> PROJECT_MODEL_ELEMENTS = new DataConstant<IProjectModelElement[]>("PROJECT_MODEL_ELEMENTS");
  }

  public static class SolutionDataContextEx
  {
    /// <summary>A data context that gives the solution.</summary>
    public static IDataContext ToDataContext(this ISolution solution) => new SolutionDataContext(solution);

    private sealed class SolutionDataContext : IDataContext
    {
      private readonly ISolution mySolution;

      public SolutionDataContext(ISolution solution)
      {
        mySolution = solution;
      }

      public T GetData<T>(DataConstant<T> key) where T : class => ReferenceEquals(key, ProjectModelDataConstants.SOLUTION) ? mySolution as T : null;
      public T TryGetComponent<T>() where T : class => (mySolution as JetBrains.Application.Components.ComponentContainer)?.TryGetComponent<T>();
    }
  }
}
