// Stand-in for the IDE's window and tool-window components that the diagram parts call
// (JetBrains.Application.UI.PersistableDocument, JetBrains.Application.Icons,
// JetBrains.ReSharper.Feature.Services.Diagrams, JetBrains.UI.Controls, the Metro controls): themed icons, document
// tabs, tool windows, busy indicators, drag and drop, the solutions manager (view-model bases, popups anchored to the
// main window and the cross-framework control are in stubs/Platform). Plain: they keep what they are given; nothing is
// shown.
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
    public JetBrains.Application.UI.WindowManagement.WindowFrame WindowFrame { get; } =
      new JetBrains.Application.UI.WindowManagement.WindowFrame(new JetBrains.Application.Threading.ShellThreading());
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

  /// <summary>The WPF side of <see cref="IThemedIconManager"/> (which is in stubs/Platform, as the UI application names it).</summary>
  public static class ThemedIconManagerEx
  {
    /// <summary>The manager's image look-up; a manager that has none gives no images.</summary>
    public static IThemedIconManagerRawApi GetRawApi(this IThemedIconManager manager) => manager as IThemedIconManagerRawApi ?? NoImages.Instance;

    private sealed class NoImages : IThemedIconManagerRawApi
    {
      public static readonly NoImages Instance = new NoImages();
      public ImageSource GetIconImageSource(IconId iconId) => null;
    }
  }

  /// <summary>A themed icon manager that has no WPF images (its GDI+ ones are stubs/Platform's squares): the stand-in
  /// shows nothing.</summary>
  public class ThemedIconManager : IThemedIconManager, IThemedIconManagerRawApi
  {
    public ThemedIconCollection Icons { get; } = new ThemedIconCollection();
    public JetBrains.DataFlow.IProperty<string> CurrentIconTheme { get; } = new JetBrains.DataFlow.Property<string>("CurrentIconTheme", "Default");
    public ImageSource GetIconImageSource(IconId iconId) => null;
  }
}

namespace JetBrains.UI.Controls.TreeGrid.Primitives
{
  /// <summary>The Metro busy indicator: a WPF control that shows work going on.</summary>
  public class MetroBusyIndicatorPresentation : ContentControl
  {
    public bool IsBusy { get; set; }
    public string Text { get; set; }
    public System.Windows.Media.Brush IndicatorBrush { get; set; }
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

  public interface IServicesGraphViewer
  {
    void ShowDiagramInToolwindow(string name, IDiagramGraph graph, Lifetime lifetime);
  }

  /// <summary>Shows a services graph in a tool window through the platform's graph viewer.</summary>
  public abstract class ServicesGraphViewerDefault : IServicesGraphViewer
  {
    public abstract void ShowDiagramInToolwindow(string name, IDiagramGraph graph, Lifetime lifetime);
  }
}

namespace JetBrains.ProjectModel
{
  /// <summary>The open solutions.</summary>
  public class SolutionsManager
  {
    public JetBrains.DataFlow.IViewable<ISolution> Solutions { get; set; }
  }
}

namespace JetBrains.Application.UI.Commands
{
  /// <summary>A WPF command that runs the action; it can always run unless made with false.</summary>
  public class SimpleCommand : System.Windows.Input.ICommand
  {
    private readonly System.Action myAction;
    private readonly bool myCanExecute;

    public SimpleCommand(System.Action action, bool canExecute = true)
    {
      myAction = action;
      myCanExecute = canExecute;
    }

    public bool CanExecute(object parameter) => myCanExecute;
    public void Execute(object parameter) => myAction();

    public event System.EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }
  }
}
