/*
 * Sets up the shell and solution that the diagram parts look their components up in, and exposes
 * the main ones as properties. The shell gets its locks, five grouping providers in a feature
 * parts container, a grouping manager over that container, graph persistence and a task executor.
 * The solution shares the shell's locks and gets its code model services, the architecture graph
 * manager, and the type dependency searcher, manager and viewer. Each component is made after the
 * ones its constructor takes. Disposing the host terminates the lifetime the solution was
 * registered with.
 */
using System;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Progress;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Build;
using JetBrains.ProjectModel.Impl;
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Resources.Shell;

namespace Diagramming
{
  /// <summary>
  /// What the IDE would give the diagram parts: a shell with its locks and the shell components (the grouping manager
  /// with the grouping providers as feature parts, graph persistence, the task executor), and a solution with its
  /// components (its code model, the architecture graph manager, the type dependency searcher and managers). The
  /// solution lives until the host is disposed.
  /// </summary>
  public sealed class DiagramHost : IDisposable
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();

    public DiagramHost(string solutionName)
    {
      // The new shell is assigned to Shell.Instance, so code that reaches the shell statically
      // gets this one.
      Shell = new Shell(new ShellLocks());
      Shell.Instance = Shell;
      FeatureParts = new FeaturePartsContainer(
        new SolutionFoldersGroupingProvider(), new FileStructureGroupingProvider(),
        new NoneGroupingProvider(), new NamespaceGroupingProvider(), new ProjectStructureGroupingProvider());
      // The grouping manager is built over the same container the shell registers, so both work
      // with the same five providers.
      GroupingManager = new GraphGroupingManager(FeatureParts);
      Shell.Register(FeatureParts);
      Shell.Register(GroupingManager);
      Shell.Register(new GraphPersistence());
      Shell.Register(new UITaskExecutor());

      // The solution uses the shell's locks rather than locks of its own.
      Solution = new SolutionElement(solutionName) {Locks = Shell.Locks};
      // Registering the host's lifetime ties the solution to it; Dispose terminates that lifetime.
      Solution.Register(myLifetime);
      PsiServices = new PsiServices {Solution = Solution};
      Solution.Register(PsiServices);
      Solution.Register(new ArchitectureElementBuilder());
      Solution.Register(new OutputAssemblies(Solution));
      // This has to come after the grouping manager and the feature parts, because its constructor
      // takes both.
      ArchitectureGraphManager = new ArchitectureGraphManager(Solution, GroupingManager, FeatureParts);
      Solution.Register(ArchitectureGraphManager);

      // One IoC service is shared by the searcher and the node factory below.
      var ioc = new InversionOfControlService();
      var searcher = new TypeDependenciesSearcher(Solution, Shell.Locks, ioc);
      Solution.Register(searcher);
      // The manager uses the searcher registered just above, so the searcher must be made first.
      TypeDependenciesManager = new TypeDependenciesDiagramManager(new DeclaredElementNodesFactory(Solution, ioc), searcher);
      Solution.Register(TypeDependenciesManager);
      TypesViewer = new PrintingTypesRelationsViewer(Solution, TypeDependenciesManager);
      Solution.Register(TypesViewer);
    }

    public Shell Shell { get; }
    public FeaturePartsContainer FeatureParts { get; }
    public GraphGroupingManager GroupingManager { get; }
    public SolutionElement Solution { get; }
    public PsiServices PsiServices { get; }
    public ArchitectureGraphManager ArchitectureGraphManager { get; }
    public TypeDependenciesDiagramManager TypeDependenciesManager { get; }
    public PrintingTypesRelationsViewer TypesViewer { get; }
    /// <summary>
    /// This is read from the shell on each access rather than kept in a field.
    /// </summary>
    public IGraphPersistence GraphPersistence => Shell.GetComponent<IGraphPersistence>();
    public Lifetime Lifetime => myLifetime.Lifetime;

    public void Dispose() => myLifetime.Terminate();
  }

  /// <summary>The type diagrams' viewer with no window: it keeps the graph it would show, with the diagram's title.</summary>
  public class PrintingTypesRelationsViewer : TypesRelationsViewerInteractive
  {
    public PrintingTypesRelationsViewer(ISolution solution, TypeDependenciesDiagramManager diagramManager) : base(solution, diagramManager)
    {
    }

    public string LastTitle { get; private set; }
    public TypesDependenciesGraph LastGraph { get; private set; }

    /// <summary>
    /// Instead of opening a window, this keeps the graph and title of the latest call and
    /// overwrites earlier ones; both stay null until the first call.
    /// </summary>
    protected override void OpenView(TypesDependenciesGraph graph, string title, JetBrains.ReSharper.Feature.Services.Diagrams.TypeDependenciesOptions options)
    {
      LastTitle = title;
      LastGraph = graph;
    }
  }
}
