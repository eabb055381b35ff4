using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.PersistableDocument;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// Opens type dependency diagrams: for chosen types, for the types of chosen project items, or for
  /// the links from projects' types into other modules. The graph is built first (under a read lock,
  /// in the universal compilation context); an empty graph opens nothing. The diagram then opens in
  /// a document tab that lives until the tab closes or the solution does.
  /// </summary>
  [SolutionComponent]
  public class TypesRelationsViewerInteractive
  {
    private const string TitleBase = "Type Dependencies Diagram";

    [NotNull] private readonly ISolution mySolution;
    [NotNull] private readonly TypeDependenciesDiagramManager myDiagramManager;

    public TypesRelationsViewerInteractive([NotNull] ISolution solution, [NotNull] TypeDependenciesDiagramManager diagramManager)
    {
      mySolution = solution;
      myDiagramManager = diagramManager;
    }

    /// <summary>Shows the dependencies among the types (and the types they depend on).</summary>
    public void ShowTypesDependencies([NotNull] ICollection<ITypeElement> typeElements, [CanBeNull] TypeDependenciesOptions options)
    {
      var graph = BuildTypesDependencies(typeElements, NullProgressIndicator.Instance);
      Show(graph, CreateTitle(typeElements.Select(element => element.ShortName)), options);
    }

    /// <summary>Shows the dependencies among the types declared under the project items.</summary>
    public void ShowTypesDependencies([NotNull] IEnumerable<IProjectModelElement> projectItems, [CanBeNull] TypeDependenciesOptions options)
    {
      var items = projectItems.ToList();
      var graph = BuildTypesDependencies(CollectTypeElements(items), NullProgressIndicator.Instance);
      Show(graph, CreateTitle(items.Select(item => item.Name)), options);
    }

    /// <summary>Shows how the types of the projects depend on the types of the modules.</summary>
    public void ShowDependenciesToExternalModules([NotNull] IEnumerable<IProjectModelElement> projects, [NotNull] ICollection<IModule> modules)
    {
      var projectList = projects.ToList();
      var graph = BuildDependenciesToExternalModules(projectList, modules, NullProgressIndicator.Instance);
      Show(graph, CreateTitle(projectList.Select(project => project.Name)) + " to " + string.Join(", ", modules.Select(module => module.Name)), null);
    }

    [NotNull]
    public TypesDependenciesGraph BuildTypesDependencies([NotNull] ICollection<ITypeElement> typeElements, [NotNull] IProgressIndicator progress)
    {
      var targets = typeElements.Where(TypeDependenciesUtil.FilterTypeElement).ToList();
      TypesDependenciesGraph graph = null;
      ReadLockCookie.Execute(() =>
      {
        using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
          graph = myDiagramManager.BuildTypesDiagramGraph(targets, progress);
      });
      return graph;
    }

    [NotNull]
    public TypesDependenciesGraph BuildDependenciesToExternalModules([NotNull] IEnumerable<IProjectModelElement> projects, [NotNull] ICollection<IModule> modules,
      [NotNull] IProgressIndicator progress)
    {
      var sources = CollectTypeElements(projects);
      TypesDependenciesGraph graph = null;
      ReadLockCookie.Execute(() =>
      {
        using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
          graph = myDiagramManager.BuildDependencyDiagram(sources, modules, progress);
      });
      return graph;
    }

    /// <summary>The types declared in the files under the project items, each once.</summary>
    [NotNull]
    public static ICollection<ITypeElement> CollectTypeElements([NotNull] IEnumerable<IProjectModelElement> projectItems)
    {
      var collector = new TypeElementsCollector();
      foreach (var item in projectItems)
        item.Accept(collector);
      return collector.TypeElements.ToList();
    }

    private void Show([NotNull] TypesDependenciesGraph graph, [NotNull] string title, [CanBeNull] TypeDependenciesOptions options)
    {
      if (graph.Nodes.Count == 0)
      {
        MessageBox.ShowInfo("There are no types to show on the diagram.", TitleBase);
        return;
      }

      OpenView(graph, title, options);
    }

    /// <summary>Opens the diagram's document tab (the WPF part).</summary>
    protected virtual void OpenView([NotNull] TypesDependenciesGraph graph, [NotNull] string title, [CanBeNull] TypeDependenciesOptions options)
    {
      var definition = Lifetime.Define(mySolution.GetLifetime(), TitleBase);
      var uiApplication = Shell.Instance.GetComponent<IUIApplication>();
      var actionBarManager = Shell.Instance.GetComponent<IActionBarManager>();

      var wrapper = new TypeDependenciesDiagramWrapper(graph, definition.Lifetime, actionBarManager, uiApplication, mySolution);
      var descriptor = new TypeDependenciesDiagramDescriptor(definition, uiApplication, mySolution, graph, wrapper,
        Shell.Instance.GetComponent<IActionManager>(), actionBarManager, mySolution.GetComponent<GraphGroupingManager>(),
        mySolution.GetComponent<IMainWindowPopupWindowContext>(), options?.ShouldInitiallyCollapse);
      descriptor.ApplyGrouping();
      descriptor.UpdateCanvas(0);

      var view = Shell.Instance.GetComponent<PersistableViewManager>()
        .CreatePersistableView(definition, new PersistableDocument(title), descriptor.YFilesControl);
      view.Open();
      view.WindowFrame.Closed.Advise(definition.Lifetime, definition.Terminate);
    }

    [NotNull]
    private static string CreateTitle([NotNull] IEnumerable<string> names)
    {
      var list = names.Where(name => !string.IsNullOrEmpty(name)).ToList();
      if (list.Count == 0) return TitleBase;
      return TitleBase + " for " + list[0] + (list.Count > 1 ? " and other" : "");
    }
  }
}
