/*
 * Builds the WPF tooltip popups for a type dependencies diagram. Depending on what is hovered, it
 * shows a type node, a project folder group, a typed relation edge, or a bundle of edges between
 * two nodes. GetToolTipContent picks a private builder by element kind and dependency type. Each
 * builder stacks rows into a Grid through AddRowChild and shares the margin constants and the
 * striped row background. Each hyperlink click handler defers its action through
 * ExecuteOrQueueReadLock with a lifetime, and most actions call back into the diagram descriptor
 * to add types, navigate or expand groups. The folder scan and the usages search run as read-lock
 * tasks. Their continuations run on the main-thread scheduler and patch a grid that was already
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.DataFlow;
using JetBrains.Diagramming;
using JetBrains.DocumentManagers;
using JetBrains.IDE;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.AspectLookupItems.Presentations;
using JetBrains.ReSharper.Feature.Services.Descriptions;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation;
using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;
using JetBrains.ReSharper.Feature.Services.Navigation.Descriptors;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.Misc;
using JetBrains.ReSharper.Feature.Services.Navigation.Requests;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation;
using JetBrains.ReSharper.Feature.Services.Presentation;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.ReSharper.Features.Diagramming.Types.Actions;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Features.Navigation.Features.FindReferencedCode;
using JetBrains.ReSharper.Features.Navigation.Features.HighlightUsages;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Caches;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Caches2;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.UI.Controls;
using JetBrains.UI.Extensions;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.UI.Utils;
using JetBrains.Util;
using SizeF = System.Drawing.SizeF;

#pragma warning disable 219

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// Keeps only the descriptor, presenter, locks and brushes as instance state. Every per-popup
  /// value lives in locals and closures, so one instance can build many popups.
  /// </summary>
  public class PopupHelper
  {
    /// <summary>
    /// Margins used by most section text blocks as Thickness(LeftMargin, TopMargin, RightMargin,
    /// BottomMargin), so section headers and lists line up at the same indent.
    /// </summary>
    private const int TopMargin = 3;
    private const int BottomMargin = 3;
    private const int LeftMargin = 15;
    private const int RightMargin = 10;
    private IDeclaredElementDescriptionPresenter myPresenter;
    /// <summary>
    /// Supplies the dependency graph store (TypeDependenciesGraph.Store) and DisplayedElements, and
    /// receives the add, navigate and expand requests fired by the popup hyperlinks.
    /// </summary>
    private readonly TypeDependenciesDiagramDescriptor myDescriptor;
    /// <summary>
    /// Resolved once in the constructor and applied to the indeterminate progress bar that
    /// RenderUsages shows while its search runs.
    /// </summary>
    private readonly Style myProgressBarStyle;
    /// <summary>
    /// Taken from the shell at construction. Every hyperlink click handler and background task in
    /// this class goes through these locks.
    /// </summary>
    private readonly IShellLocks myLocks = Shell.Instance.Locks;
    /// <summary>
    /// Background of every popup grid, including the invalid-element message.
    /// </summary>
    private SolidColorBrush myDefaultBackground = new SolidColorBrush(Color.FromRgb(255, 252, 248));
    /// <summary>
    /// Striped-row brush. Each list builder flips a bool per row and uses Transparent on one phase
    /// and this brush on the other. The first row is transparent, the second striped, and so on.
    /// </summary>
    private SolidColorBrush myAlternativeRowBackground = new SolidColorBrush(Color.FromRgb(245, 240, 232));

    public PopupHelper(IDeclaredElementDescriptionPresenter presenter, TypeDependenciesDiagramDescriptor descriptor)
    {
      myPresenter = presenter;
      myDescriptor = descriptor;
      // BeginInit/EndInit bracket the Source assignment, so the XAML is loaded as one
      // initialization step before the indexer below is read.
      var resourceDictionary = new ResourceDictionary();
      resourceDictionary.BeginInit();
      resourceDictionary.Source = new Uri(@"pack://application:,,,/JetBrains.ReSharper.Features.Diagramming;Component/src/Types/UI/DataTemplates.xaml");
      resourceDictionary.EndInit();
      // The resource dictionary indexer returns null for a missing key. In that case the cast
      // yields null and the progress bar gets no custom style.
      myProgressBarStyle = (Style)resourceDictionary["MetroStyleProgressBar"];
    }

    /// <summary>
    /// Builds a folder popup. It collects the type nodes under the group, gathers the project
    /// modules that their valid usage targets live in, and removes the folder's own project. It
    /// then renders the caption with counts followed by the referenced modules list.
    /// </summary>
    private UIElement GetProjectFolderGroupNodeContent(ProjectFolderGroupNode projectFolderNode, Lifetime lifetime)
    {
      // A folder that no longer exists in the project model gets the invalid-element message
      // instead of any content.
      if (!projectFolderNode.ProjectFolder.IsValid())
      {
        return GetInvalidElementConent();
      }
      // Only nodes that are ITypeElementNode are kept. The same list is handed to
      // RenderGroupCaption, which compares it with the folder's actual contents.
      var nodes = myDescriptor.GetOnlylLeafAndAllNested(new[] { projectFolderNode }).OfType<ITypeElementNode>().ToList();
      // A set, so a module reached by many types is listed once. For example, three types all
      // using types from the same assembly yield a single entry.
      var referencedModules = new JetHashSet<IModule>();
      foreach (var node in nodes)
      {
        var typeElement = node.TypeElement;
        // Nodes whose type element is gone, and types without a dependency record in the store,
        // contribute no modules.
        if (typeElement == null)
          continue;
        var typeDependencies = myDescriptor.TypeDependenciesGraph.Store.GetTypeDependencies(typeElement);
        if (typeDependencies == null)
          continue;
        // Only usages dependencies count toward referenced modules. Inheritance, injection and the
        // other kinds are ignored here, and targets that are no longer valid are dropped.
        var usagesDependencies = typeDependencies.TargetsToDependenciesMap.Values.OfType<UsagesDependency>().Where(
          dependency => dependency.TargetTypeElement.IsValid()).ToList();
        // The cast requires each usage target to be an IClrDeclaredElement.
        // ContainingProjectModule gives the project or assembly that owns the target.
        var modules = usagesDependencies.Select(
          dependency => ((IClrDeclaredElement) dependency.TargetTypeElement).Module.ContainingProjectModule).ToList();
        referencedModules.AddRange(modules);
      }
      // Removes the folder's own project so that references inside the same project are not listed
      // as external modules.
      referencedModules.Remove(projectFolderNode.ProjectFolder.GetProject());

      // ClipToBounds keeps long captions inside the 400–1000 width range instead of spilling past
      // the popup border.
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ClipToBounds = true,
        ShowGridLines = false,
        MinWidth = 400,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };
      // The caption must be added before the modules grid, because AddRowChild stacks rows in call
      // order.
      RenderGroupCaption(projectFolderNode, lifetime, nodes, popupGrid);
      RenderReferencedModulesGrid(projectFolderNode, lifetime, popupGrid, referencedModules);
      return popupGrid;
    }

    /// <summary>
    /// Adds a "Referenced modules" header with an "Add all referenced types" link, then a
    /// one-column grid with one striped row per module, in the set's enumeration order. The grid is
    /// added even when the set is empty.
    /// </summary>
    private void RenderReferencedModulesGrid(ProjectFolderGroupNode projectFolderNode, Lifetime lifetime, Grid popupGrid, JetHashSet<IModule> referencedModules)
    {
      var section = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin)
      };
      var caption = new RichTextPresenter("Referenced modules")
      {
        FontSize = 12,
        Margin = new Thickness(0, 0, 7, 0),
        FontWeight = FontWeights.Bold,
        Background = Brushes.Transparent,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left
      };
      section.Inlines.Add(caption);
      section.Inlines.Add("•");
      var link = new Hyperlink(new Run("Add all referenced types"));
      // The click asks the descriptor to add everything the folder references. It runs under a
      // read lock bound to the popup's lifetime, as every action in this class does.
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add all referenced types",
        () => myDescriptor.AddAllReferenced(new[] { projectFolderNode }));
      link.OnEventC(Hyperlink.ClickEvent, handler);
      var textBlock = new TextBlock
      {
        FontSize = 12,
        HorizontalAlignment = HorizontalAlignment.Right,
        TextAlignment = TextAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(7, 0, 0, 0)
      };
      textBlock.Inlines.Add(link);
      section.Inlines.Add(textBlock);
      // Appends the header as the next row of the popup grid, below the caption.
      popupGrid.AddRowChild(string.Empty, section);

      var modulesGrid = new Grid
      {
        Background = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 0, 0, 10),
      };
      modulesGrid.ColumnDefinitions.Add(new ColumnDefinition());
      // Starts true so the first module row is transparent, and flips after each module to stripe
      // the list.
      var light = true;
      foreach (var referencedModule in referencedModules)
      {
        PresentReferencedModule(projectFolderNode, referencedModule, modulesGrid, lifetime, light);
        light = !light;
      }
      popupGrid.AddRowChild(string.Empty, modulesGrid);
    }

    /// <summary>
    /// Adds one module row. The row shows the module icon and a hyperlink with the module name.
    /// Clicking it asks the descriptor to add the dependencies from this folder to that single
    /// module.
    /// </summary>
    private void PresentReferencedModule(ProjectFolderGroupNode projectFolderNode, IModule referencedModule, Grid methodsGrid, Lifetime lifetime, bool light)
    {
      var namePanel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 2, 0, 2) };
      var moduleNameText = new RichText(GotoMenuItemUtil.GetModuleName(referencedModule, false));
      var moduleIcon = Shell.Instance.GetComponent<ProjectModelElementPresentationService>().GetIcon(referencedModule);
      var iconPresenter = new InlineUIContainer(new ContentPresenter { Content = moduleIcon, Margin = new Thickness(15, 0, 0, 0) }) { BaselineAlignment = BaselineAlignment.Center };
      namePanel.Inlines.Add(iconPresenter);
      var hyperlink = new Hyperlink(new Run((string) moduleNameText));
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateFromPopup",
        () => myDescriptor.AddExternalModulesDependencies(new[] { projectFolderNode }, new[] { referencedModule }));
      hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
      namePanel.Inlines.Add(hyperlink);

      // The row definition is added before the border, so Count - 1 below is the index of this new
      // row.
      methodsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      var br = light ? Brushes.Transparent : myAlternativeRowBackground;
      var border = new Border { Background = br };
      methodsGrid.AddChild(border);
      // Places the border in the row just created and in the only column. Without this every
      // border would stack in row 0.
      border.Set(Grid.RowProperty, methodsGrid.RowDefinitions.Count - 1);
      border.Set(Grid.ColumnProperty, 0);
      border.Child = namePanel;
    }

    /// <summary>
    /// Builds the folder caption: the folder name, a count of nested types, and, once the
    /// background scan finishes, a link that adds the types the folder holds but the diagram lacks.
    /// </summary>
    private void RenderGroupCaption(ProjectFolderGroupNode projectFolderNode, Lifetime lifetime, List<ITypeElementNode> nodes, Grid popupGrid)
    {
      var caption = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(15, 10, 10, 3),
      };
      var namePresenter = new RichTextPresenter(projectFolderNode.Name)
      {
        FontSize = 16,
        Foreground = new SolidColorBrush(Color.FromRgb(101, 99, 98)),
        Margin = new Thickness(0, 0, 7, 0),
        Background = Brushes.Transparent,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left,
      };
      caption.Inlines.Add(namePresenter);
      caption.Inlines.Add("•");
      // The count comes from GraphUtils over the group node, and the noun form is chosen from that
      // count before being formatted into "N … inside".
      var nestedCount = GraphUtils.GetNestedItemsCount(projectFolderNode);
      var typesWord = NounUtil.ToPluralOrSingular("type", nestedCount);
      var countText = $"{nestedCount} {typesWord} inside";
      var countTextBlock = new TextBlock
      {
        Text = countText,
        FontSize = 12,
        FontWeight = FontWeights.Bold,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(7, 0, 7, 0)
      };
      caption.Inlines.Add(countTextBlock);

      // Assigned inside the task body and read by the continuation. It stays null if the task is
      // cancelled before the body runs, and the continuation checks for that.
      TypeElementsCollector collector = null;
      // Runs under a read lock (TakeReadLock). It seeds a collector with the type elements already
      // shown as nodes and walks the folder with it as a visitor.
      var task = myLocks.Tasks.Create(lifetime, () =>
        {
          var typeElements = nodes.SelectNotNull(node => node.TypeElement).ToHashSet();
          collector = new TypeElementsCollector(typeElements);
          // The second lambda is the cancellation condition. It stops when the lifetime ends, or
          // when running off the UI thread while a write lock is pending, so this read does not
          // hold up writers.
          projectFolderNode.ProjectFolder.Accept(collector);
        }, () => lifetime.IsTerminated || (((IThreading)myLocks).Dispatcher.CheckAccess() == false && myLocks.ContentModelLocks.IsWriteLockRequested), TaskCreationOptions.None,
        new TaskJetProperties { TakeReadLock = true });

      task.ContinueWith(task1 =>
      {
        // Adds nothing when the popup is gone, the task was cancelled, or nothing is missing. For
        // example, a ToAddCount of 0 leaves the caption exactly as first rendered.
        if (lifetime.IsTerminated || collector == null || collector.ToAddCount == 0) return;
        // Mutates the caption that was already added to the grid, so the link appears inside a
        // popup that may already be on screen.
        caption.Inlines.Add("•");
        var itemsWord = NounUtil.ToPluralOrSingular("item", collector.ToAddCount);
        var addText = $"Add {collector.ToAddCount} missing {itemsWord}";
        var hyperlink = new Hyperlink(new Run(addText));
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add all missing Types",
          () => myDescriptor.AddTypeElements(collector.TypeElements));
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        var addTextBlock = new TextBlock
        {
          FontSize = 12,
          HorizontalAlignment = HorizontalAlignment.Left,
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(7, 0, 0, 0)
        };
        addTextBlock.Inlines.Add(hyperlink);
        caption.Inlines.Add(addTextBlock);
      }, myLocks.Tasks.GuardedMainThreadScheduler);
      // The continuation is attached before Start, so it cannot miss a task that finishes
      // immediately.
      myLocks.Tasks.Start(task);
      // The caption row is added right away with only the name and count. The async link is
      // appended to it later.
      popupGrid.AddRowChild(string.Empty, caption);
    }

    /// <summary>
    /// Main entry point. Relation edges with a dependency, project folder groups and type nodes
    /// each get their own builder. Assembly and namespace groups return null. Any other element, or
    /// an edge whose dependency matches no handled kind, reaches the ArgumentException. The result
    /// is wrapped in a one-pixel border.
    /// </summary>
    [CanBeNull]
    public UIElement GetToolTipContent(IDiagramGraphElement element, Lifetime lifetime)
    {
      // Callers must already hold read access; the builders read PSI and the dependency store
      // synchronously.
      myLocks.AssertReadAccessAllowed();

      // Sets a universal compilation context only if none is active, so formatting and resolution
      // below have a context to work in.
      using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
      {
        UIElement toolTipContent = null;
        var typesRelationEdge = element as TypesRelationEdge;
        // Edges with a null Dependency skip this block entirely and end at the exception unless
        // matched below.
        if (typesRelationEdge != null && typesRelationEdge.Dependency != null)
        {
          if (!typesRelationEdge.Source.IsPsiValid() || !typesRelationEdge.Target.IsPsiValid())
          {
            toolTipContent = GetInvalidElementConent();
          }
          // Usages edges are recognized by runtime class. The remaining kinds are recognized by
          // the Dependency.Type enum value.
          var usagesDependency = typesRelationEdge.Dependency as UsagesDependency;
          if (usagesDependency != null)
            toolTipContent = GetUsagesDependencyContent(usagesDependency, typesRelationEdge, lifetime);
          else if (typesRelationEdge.Dependency.Type == TypeElementDependencyType.Inheritance)
            toolTipContent = GetInheritanceDependencyContent(typesRelationEdge.Dependency, typesRelationEdge,
                                                             lifetime);
          else if (typesRelationEdge.Dependency.Type == TypeElementDependencyType.Aggregation)
            toolTipContent = GetAggregationDependencyContent(typesRelationEdge.Dependency, typesRelationEdge, lifetime);
          else if (typesRelationEdge.Dependency.Type == TypeElementDependencyType.ReturnType)
            toolTipContent = GetReturnTypeDependencyContent(typesRelationEdge.Dependency, typesRelationEdge,
                                                            lifetime);
          else if (typesRelationEdge.Dependency.Type == TypeElementDependencyType.Injection)
            toolTipContent = GetInjectionDependencyContent(typesRelationEdge.Dependency, typesRelationEdge,
                                                           lifetime);
        }

        // The checks that follow run even after an edge was handled. They are independent type
        // tests, so each element matches at most one of them.
        if (element is ProjectFolderGroupNode)
          toolTipContent = GetProjectFolderGroupNodeContent((ProjectFolderGroupNode)element, lifetime);

        if (element is AssemblyGroupNode || element is NamespaceGroupNode)
          return null;

        var typeElementNode = element as ITypeElementNode;
        if (typeElementNode != null)
          toolTipContent = GetTypeElementNodeContent(typeElementNode, lifetime);

        // Only non-null content is wrapped. A null here means nothing recognized the element.
        if (toolTipContent != null)
        {
          var popup = new Border { BorderThickness = new Thickness(1, 1, 1, 1), BorderBrush = new SolidColorBrush(Color.FromRgb(246, 241, 233))};
          popup.Child = toolTipContent;
          return popup;
        }
        throw new ArgumentException("unknown element");
      }
    }

    /// <summary>
    /// An injection edge shows the dependency's SourceDeclaredElement through the shared rich
    /// presentation, with a go-to-declaration link.
    /// </summary>
    private UIElement GetInjectionDependencyContent(TypeElementsDependency dependency, TypesRelationEdge typeRelationEdge, Lifetime lifetime)
    {
      var declaredAssessor = dependency.SourceDeclaredElement;
      return GetRichDeclaredElementPresentation(declaredAssessor);
    }

    /// <summary>
    /// A return-type edge lists the members of the source that expose the target type, under an
    /// "Exposing APIs" header. Each member appears as a formatted signature with the type portion
    /// recolored.
    /// </summary>
    private UIElement GetReturnTypeDependencyContent(TypeElementsDependency dependency, TypesRelationEdge typeRelationEdge, Lifetime lifetime)
    {
      var returnTypeMember = dependency as ReturnTypeDependency;
      // The dependency must be a ReturnTypeDependency, since its TypeMembers list drives the rows.
      Assertion.AssertNotNull(returnTypeMember, "returnTypeMember != null");
      if (!dependency.TargetTypeElement.IsValid() || !dependency.SourceTypeElement.IsValid())
      {
        return GetInvalidElementConent();
      }
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ShowGridLines = false,
        MinWidth = 450,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };
      popupGrid.AddRowChild(string.Empty, new TextBlock
      {
        Text = "Exposing APIs",
        FontSize = 12,
        Margin = new Thickness(15, 10, 10, 3),
        Background = Brushes.Transparent,
        Foreground = Brushes.Black,
        FontWeight = FontWeights.Bold,
      });
      var firstItem = true;
      var assessors = returnTypeMember.TypeMembers;
      // If any listed member is invalid, the whole popup is replaced by the invalid-element
      // message, not just that row.
      if (assessors.Any(member => !member.IsValid()))
      {
        return GetInvalidElementConent();
      }
      // MemberComparer collapses duplicate members, so a member recorded twice produces one row.
      foreach (var member in assessors.Distinct(DeclaredElementEqualityComparer.MemberComparer))
      {
        // Accessors are skipped, and skipped entries do not flip the stripe phase.
        if (member is IAccessor)
          continue;
        if (!member.IsValid())
          continue;
        var br = firstItem ? Brushes.Transparent : myAlternativeRowBackground;
        firstItem = !firstItem;
        var firstRichTextBlock = new TextBlock
        {
          Background = br, 
          MinWidth = 450,
          MaxWidth = 1000,
          Margin = new Thickness(0, 3, 0, 3),
        };
        var memberPresentationLanguage = PresentationUtil.GetPresentationLanguage(member);
        var memberStyle = XmlDocPresenterUtil.MemberPresentationStyle;
        // Shows the containing type as a namespace-qualified name in the formatted signature.
        memberStyle.ShowTypeContainer = TypeContainerStyle.AS_NAMESPACE;

        DeclaredElementPresenterMarking marking;
        var richText = (RichText)DeclaredElementPresenter.Format(memberPresentationLanguage, memberStyle, member,
                                                       EmptySubstitution.INSTANCE, out marking);

        // SetStyle takes a start offset and a length, so `to` holds the length of the type range.
        // For example, a TypeRange of 10..16 gives 6, and six characters from offset 10 are
        // recolored.
        int to = marking.TypeRange.EndOffset - marking.TypeRange.StartOffset;
        richText.SetStyle(new TextStyle {ForegroundColor = System.Drawing.Color.FromArgb(199, 73, 204)},
                          marking.TypeRange.StartOffset, to);

        var presenter = new RichTextPresenter(richText)
        {
          FontSize = 12,
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          TextWrapping = TextWrapping.Wrap,
          HorizontalAlignment = HorizontalAlignment.Left,
          TextAlignment = TextAlignment.Left,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
        };
        firstRichTextBlock.Inlines.Add(presenter);
        popupGrid.AddRowChild(string.Empty, firstRichTextBlock);
      }
      // A 7-pixel empty label gives the popup bottom padding after the last member row.
      popupGrid.AddRowChild(string.Empty, new Label{Height = 7, Background = Brushes.Transparent});
      return popupGrid;
    }

    /// <summary>
    /// Builds the popup for a bundle of edges drawn as one line between two nodes. The caption
    /// names both ends. The edges are then split into Usages, Aggregation, Inheritance, Injection
    /// and ReturnType sections, each listing source → target pairs with the arrow in that edge
    /// kind's diagram color. It never returns null.
    /// </summary>
    [NotNull]
    public UIElement GetDummyEdgeToolTipContent(IEnumerable<ITypesRelationEdge> diagramEdges, Lifetime lifetime, IDiagramGraphNode source, IDiagramGraphNode target)
    {
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ShowGridLines = false,
        MinWidth = 150,
        MaxWidth = 1500,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 0, 0, 0),
      };
      // The caption gets the original sequence, which the "Expand nested edges" link enumerates
      // again at click time.
      RenderDummyEdgeCaption(lifetime, popupGrid, source, target, diagramEdges);
      // Materialized once so the five filters below do not re-enumerate the caller's sequence.
      var edges = diagramEdges.AsList();
      // Lazy query. It is evaluated by Any here and again by OrderBy below.
      var usageEdges = edges.Where(edge => edge.Type == TypeElementDependencyType.Usages);
      if (usageEdges.Any())
      {
        popupGrid.AddRowChild(string.Empty, new TextBlock
        {
          Text = "Usages",
          FontSize = 12,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          FontWeight = FontWeights.Bold,
        });
      }
      // Usage edges are ordered by ascending usage count. The cast requires every Usages-typed
      // edge to carry a UsagesDependency.
      var orderedEdges = usageEdges.OrderBy(edge => ((UsagesDependency) edge.Dependency).Usages.Count).ToList();
      // Edge colors come from the diagram wrapper, so the popup arrows match the lines drawn on
      // the diagram. The assertion requires that wrapper type.
      var wrapper = myDescriptor.YFilesWrapper as TypeDependenciesDiagramWrapper;
      Assertion.AssertNotNull(wrapper, "wrapper");
      // PresentSpecificEdges returns without adding anything for an empty list, so a section with
      // no edges adds no header and no rows.
      PresentSpecificEdges(lifetime, orderedEdges, popupGrid, wrapper.DefaultWeightedEdgeColor);

      var aggregationEdges = edges.Where(edge => edge.Type == TypeElementDependencyType.Aggregation).ToList();
      if (aggregationEdges.Any())
      {
        popupGrid.AddRowChild(string.Empty, new TextBlock
        {
          Text = "Aggregation Dependencies",
          FontSize = 12,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          FontWeight = FontWeights.Bold,
        });
      }
      PresentSpecificEdges(lifetime, aggregationEdges, popupGrid, wrapper.AggregationEdgeStyle.Pen.Brush as SolidColorBrush);

      var inheritanceEdges = edges.Where(edge => edge.Type == TypeElementDependencyType.Inheritance).ToList();
      if (inheritanceEdges.Any())
      {
        popupGrid.AddRowChild(string.Empty, new TextBlock
        {
          Text = "Inheritance",
          FontSize = 12,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          FontWeight = FontWeights.Bold,
        });
      }
      PresentSpecificEdges(lifetime, inheritanceEdges, popupGrid, wrapper.ImplementationEdgeStyle.Pen.Brush as SolidColorBrush);

      var injectionEdges = edges.Where(edge => edge.Type == TypeElementDependencyType.Injection).ToList();
      if (injectionEdges.Any())
      {
        popupGrid.AddRowChild(string.Empty, new TextBlock
        {
          Text = "Constructor Injections",
          FontSize = 12,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          FontWeight = FontWeights.Bold,
        });
      }
      PresentSpecificEdges(lifetime, injectionEdges, popupGrid, wrapper.InjectionTypeEdgeStyle.Pen.Brush as SolidColorBrush);

      var returnTypeEdges = edges.Where(edge => edge.Type == TypeElementDependencyType.ReturnType).ToList();
      if (returnTypeEdges.Any())
      {
        popupGrid.AddRowChild(string.Empty, new TextBlock
        {
          Text = "Return Type Dependencies",
          FontSize = 12,
          Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black,
          FontWeight = FontWeights.Bold,
        });
      }
      PresentSpecificEdges(lifetime, returnTypeEdges, popupGrid, wrapper.ReturnTypeEdgeStyle.Pen.Brush as SolidColorBrush);

      // Bottom padding row, then the same one-pixel border that GetToolTipContent applies.
      popupGrid.AddRowChild(string.Empty, new Label { Height = 7, Background = Brushes.Transparent });

      var border = new Border { BorderThickness = new Thickness(1, 1, 1, 1), BorderBrush = new SolidColorBrush(Color.FromRgb(246, 241, 233)) };
      border.Child = popupGrid;
      return border;
    }

    /// <summary>
    /// Adds the edge bundle caption: "Source depends on Target", a bullet, and an "Expand nested
    /// edges" link. Each node name is a hyperlink that navigates the diagram to that node.
    /// </summary>
    private void RenderDummyEdgeCaption(Lifetime lifetime, Grid popupGrid, IDiagramGraphNode sourceNode, IDiagramGraphNode targetNode, IEnumerable<ITypesRelationEdge> diagramEdges)
    {
      var firstNodeName = sourceNode.Name;
      var secondNodeName = targetNode.Name;
      var captionTextBlock = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(15, 10, 10, 3),
      };
      var run = new Run(firstNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink = new Hyperlink(run) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink.OnEventC(Hyperlink.ClickEvent,
                         (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(sourceNode)));
      captionTextBlock.Inlines.Add(hyperlink);

      var run2 = new Run($" depends on ")
      { 
        FontSize = 16,
        Background = Brushes.Transparent,
        Foreground = new SolidColorBrush(Color.FromRgb(101, 99, 98)),
      };
      captionTextBlock.Inlines.Add(run2);

      var run3 = new Run(secondNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink3 = new Hyperlink(run3) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink3.OnEventC(Hyperlink.ClickEvent,
                        (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(targetNode)));
      captionTextBlock.Inlines.Add(hyperlink3);
      captionTextBlock.Inlines.Add(new TextBlock{Text = "•", Margin = new Thickness(7, 0, 0, 0)});

      var expandLabel = new TextBlock { FontSize = 12, Margin = new Thickness(7, 0, 0, 0), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left};
      var expandHyper = new Hyperlink(new Run("Expand nested edges"));
      // The expand action runs under a read lock and receives the edges as passed in, not the
      // filtered lists.
      expandHyper.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Expand", () =>
      {
        ExpandEdges(diagramEdges, lifetime);
      }));
      expandLabel.Inlines.Add(expandHyper);
      captionTextBlock.Inlines.Add(expandLabel);


      popupGrid.AddRowChild(string.Empty, captionTextBlock);
    }

    /// <summary>
    /// Expands every group that encloses either end of any edge, then selects all the endpoints.
    /// Both sets deduplicate, so an ancestor shared by several edges is expanded once.
    /// </summary>
    private void ExpandEdges(IEnumerable<ITypesRelationEdge> diagramEdges, Lifetime lifetime)
    {
      var parentsToExpand = new JetHashSet<IDiagramGroupNode>();
      var itemsToSelect = new JetHashSet<IDiagramGraphNode>();
      var wrapper = myDescriptor.YFilesWrapper;
      foreach (var diagramEdge in diagramEdges)
      {
        var sourceNode = diagramEdge.Source;
        var sourceParents = new List<IDiagramGroupNode>();
        // GetParentsChain fills the list with the groups enclosing the node in the view model
        // graph.
        wrapper.ViewModelGraph.GetParentsChain(sourceNode, sourceParents);
        parentsToExpand.AddRange(sourceParents);
        itemsToSelect.Add(sourceNode);

        var targetNode = diagramEdge.Target;
        var targetParents = new List<IDiagramGroupNode>();
        wrapper.ViewModelGraph.GetParentsChain(targetNode, targetParents);
        parentsToExpand.AddRange(targetParents);
        itemsToSelect.Add(targetNode);
      }
      foreach (var diagramGroupNode in parentsToExpand)
      {
        wrapper.ExpandItem(diagramGroupNode);
      }

      // Selection is queued 100 ms later through the locks instead of running in the same pass as
      // the ExpandItem calls. It is still bound to the lifetime.
      myLocks.QueueAt(lifetime, "Select expanded", TimeSpan.FromMilliseconds(100), () => wrapper.Select(itemsToSelect));

    }


    /// <summary>
    /// Builds a three-column grid: source on the left, a 30-pixel spacer, target on the right. The
    /// grid is added to the popup before its rows are filled. At most 8 edges get rows; at the
    /// ninth a "..." line is appended to the outer grid and the loop stops. For example, 12 edges
    /// give 8 rows plus "...".
    /// </summary>
    private void PresentSpecificEdges(Lifetime lifetime, ICollection<ITypesRelationEdge> orderedUsages,
                                      Grid popupGrid, SolidColorBrush arrowColor)
    {
      // Empty input adds nothing, not even the nested grid.
      if (orderedUsages.Count == 0)
        return;
      var nestedGrid = new Grid
      {
        Background = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 3, 0, 3),
      };
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(30)});
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());
      popupGrid.AddRowChild(string.Empty, nestedGrid);

      var i = 0;
      var type = true;
      foreach (var usage in orderedUsages)
      {
        // i counts edges attempted, including edges whose rows PresentSpecificEdge drops for lack
        // of a type element.
        if (i >= 8)
        {
          var blockMore = new TextBlock
          {
            Background = Brushes.Transparent,
            Foreground = Brushes.DimGray,
            FontStyle = FontStyles.Normal,
            Text = "...",
            Margin = new Thickness(35, 0, 0, 0),
          };
          // The "..." goes to popupGrid, not nestedGrid, so it sits on its own row below the whole
          // pair table.
          popupGrid.AddRowChild(string.Empty, blockMore);
          break;
        }
        PresentSpecificEdge(usage, arrowColor, nestedGrid, lifetime, type);
        type = !type;
        i++;
      }
    }

    /// <summary>
    /// Adds one pair row to the three-column grid: source icon, name and colored arrow in column 0,
    /// and target icon and name in column 2. Edges whose source or target node has no type element
    /// produce no row.
    /// </summary>
    private void PresentSpecificEdge(ITypesRelationEdge edge, SolidColorBrush defaultWeightedEdgeColor,
                                     Grid nestedGrid, Lifetime lifetime, bool light)
    {
      var firstTypeElement = edge.Source.TypeElement;
      var secondTypeElement = edge.Target.TypeElement;
      if (firstTypeElement == null || secondTypeElement == null)
        return;
      var solution = firstTypeElement.GetSolution();
      // Icons for both ends come from the source element's solution.
      var sourceIconId = solution.GetComponent<PsiIconManager>().GetImage(firstTypeElement);
      var destinationIconId = solution.GetComponent<PsiIconManager>().GetImage(secondTypeElement);

      var pairPanel = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Left, 
        Margin = new Thickness(0, 0, 0, 0),
      };

      var icon = new InlineUIContainer(new ContentPresenter {Content = sourceIconId, Margin = new Thickness(15, 0, 0, 0)}) { BaselineAlignment = BaselineAlignment.Center };

      pairPanel.Inlines.Add(icon);

      DeclaredElementPresenterMarking marking;
      var sourceStyle = PresentationUtil.GetPresentationLanguage(firstTypeElement);
      var firstElement = (DeclaredElementPresenter.Format(sourceStyle, PresenterStyles.TypeElementPresenterStyle, firstTypeElement, out marking));
      pairPanel.Inlines.Add(firstElement);


      var arrowTextBlock = new TextBlock
      {
        Text = " → ",
        Foreground = defaultWeightedEdgeColor,
        HorizontalAlignment = HorizontalAlignment.Right
      };
      pairPanel.Inlines.Add(arrowTextBlock);

      var targetStyle = PresentationUtil.GetPresentationLanguage(secondTypeElement);
      // The marking output is overwritten here and not read afterwards; only the formatted text is
      // used.
      var second = (DeclaredElementPresenter.Format(targetStyle, PresenterStyles.TypeElementPresenterStyle,
                                                    secondTypeElement, out marking));

      var pairPanel2 = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 20, 0) };
      var icon2 = new InlineUIContainer(new ContentPresenter { Content = destinationIconId, Margin = new Thickness(5, 0, 5, 0) }) { BaselineAlignment = BaselineAlignment.Center };
      pairPanel2.Inlines.Add(icon2);
      pairPanel2.Append(second);

      // One Auto-height row per edge. All three borders below go into Count - 1, the row just
      // added.
      nestedGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
      var br = light ? Brushes.Transparent : myAlternativeRowBackground;
      {
        var border = new Border { Background = br };
        border.Child = pairPanel;
        nestedGrid.AddChild(border);
        border.Set(Grid.ColumnProperty, 0);
        border.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
      }


      {
        var border2 = new Border { Background = br, Margin = new Thickness(0, 0, 0, 0)};
        border2.Child = pairPanel2;
        nestedGrid.AddChild(border2);
        border2.Set(Grid.ColumnProperty, 2);
        border2.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
      }
      {
        // Column 1 gets an empty border with the same background, so the stripe runs across the
        // spacer instead of breaking between the two names.
        var border3 = new Border { Background = br };
        nestedGrid.AddChild(border3);
        border3.Set(Grid.ColumnProperty, 1);
        border3.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
      }
    }

    /// <summary>
    /// Builds a type node popup: caption with go-to link, XML doc text, then base types, immediate
    /// inheritors, constructor injections and references. Usages are added only for non-compiled
    /// types, since only those start the async search. A missing type element yields the
    /// invalid-element message.
    /// </summary>
    private UIElement GetTypeElementNodeContent(ITypeElementNode typeElementNode, Lifetime lifetime)
    {
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ClipToBounds = true,
        ShowGridLines = false,
        MinWidth = 450,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };
      var typeElement = typeElementNode.TypeElement;
      if (typeElement == null)
      {
        return GetInvalidElementConent();
      }
      RenderCaption(typeElement, popupGrid, lifetime);
      // When the type has XML documentation, it is rendered to rich text with leading whitespace
      // trimmed and placed in its own row under the caption.
      var xmlNode = typeElement.GetXMLDoc(true);
      if (xmlNode != null)
      {
        var richText = XmlDocRichTextPresenter.Run(xmlNode, false, KnownLanguage.ANY, typeElement.Module);
        var textBlock = new TextBlock { Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Bottom };
        var richTextPresenter = new RichTextPresenter(richText.RichText.TrimStart())
        {
          FontSize = 12,
          Margin = new Thickness(0, 0, 0, 0),
          Background = Brushes.Transparent,
          Foreground = Brushes.Black
        };
        textBlock.Inlines.Add(richTextPresenter);
        popupGrid.AddRowChild(string.Empty, textBlock);
      }
      // Section order here is the on-screen order, since each Render method appends rows as it
      // runs.
      RenderBaseTypes(typeElement, popupGrid, lifetime);
      RenderInheritors(typeElement, popupGrid, lifetime);
      RenderInjections(typeElement, popupGrid, lifetime);
      RenderReferences(typeElement, popupGrid, lifetime);
      if (!(typeElement is ICompiledElement))
      {
        RenderUsages(typeElement, popupGrid, lifetime);
      }

      // A 10-pixel spacer ends the synchronous part. RenderUsages placed its placeholder rows
      // before it and keeps patching the grid afterwards.
      popupGrid.AddRowChild(string.Empty, new Grid { Height = 10, Background = Brushes.Transparent});

      return popupGrid;
    }

    /// <summary>
    /// Builds a single-row grid holding a bold warning message. It is returned wherever a builder
    /// finds an element missing or no longer valid.
    /// </summary>
    private UIElement GetInvalidElementConent()
    {
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ShowGridLines = false,
        MinWidth = 450,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };

      var message = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(3, 5, 5, 10), Background = myDefaultBackground,
        Text = "This element is invalid. Perhaps it was modified or removed. Try to refresh the diagram",
        Foreground = Brushes.IndianRed,
        FontWeight = FontWeights.Bold
      };
      popupGrid.AddRowChild(string.Empty, message);
      return popupGrid;
    }

    /// <summary>
    /// Lists the valid Injection dependency targets of the type as comma-separated links under a
    /// "Constructor dependencies" header. The header is added when the first target is found and
    /// carries an "Add all" link.
    /// </summary>
    private void RenderInjections(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      var hasInjections = false;
      var textBlock = new TextBlock { Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin), TextWrapping = TextWrapping.Wrap};
      var dependencies = myDescriptor.TypeDependenciesGraph.Store.GetTypeDependencies(typeElement);
      // A type without a dependency record in the store gets no injections section.
      if (dependencies == null)
      {
        return;
      }
      var first = true;
      var allParamaters = new List<ITypeElement>();
      foreach (var dependency in dependencies.TargetsToDependenciesMap.Values)
      {
        if (dependency.Type != TypeElementDependencyType.Injection)
          continue;
        var declaredElement = dependency.TargetTypeElement;
        if (!declaredElement.IsValid())
          continue;
        allParamaters.Add(declaredElement);
        if (!hasInjections)
        {
          // The "Add all" closure captures allParamaters while it is still being filled. By click
          // time the list holds every injected type found by this loop.
          AddSectionWithOneHyperlink(popupGrid, lifetime, () => myDescriptor.AddTypeElements(allParamaters), "Constructor dependencies", "Add all");
          hasInjections = true;
        }

        var hyperlink = new Hyperlink(new Run(declaredElement.ShortName) { FontStyle = FontStyles.Normal });
        // The click first navigates the diagram to the popup's own type when the target is already
        // displayed, then asks the descriptor to add the target.
        hyperlink.OnEventC(Hyperlink.ClickEvent, (sender, args) =>
        {
          myLocks.ExecuteOrQueueReadLock(lifetime, "Add Parameter", () =>
          {
            if (myDescriptor.DisplayedElements.Contains(declaredElement))
            {
              myDescriptor.Navigate(typeElement);
            }
            myDescriptor.AddTypeElements(new[] { declaredElement });
          });
        });
        // Separators go before every link except the first, giving "A, B, C".
        if (!first)
        {
          textBlock.Append(", ");
        }
        first = false;
        textBlock.Append(hyperlink);
      }
      // The links row goes in only when at least one injection was found, directly under the
      // header row.
      if (hasInjections)
      {
        popupGrid.AddRowChild(string.Empty, textBlock);
      }
    }

    /// <summary>
    /// Shows "Searching for Usages..." and an indeterminate progress bar at once. A read-lock task
    /// then finds references (REFERENCES | REDUNDANT) to the type in its search domain and collects
    /// each occurrence's containing type into a set. Its main-thread continuation removes the
    /// placeholders and renders the result.
    /// </summary>
    private void RenderUsages(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      // A set, so many occurrences inside the same type count as one usage entry.
      var usages = new JetHashSet<ITypeElement>();
      var textBlockFindingUsages = new TextBlock()
      {
        FontSize = 12,
        Margin = new Thickness(10, 0, 5, 5),
        Background = Brushes.Transparent,
        Foreground = Brushes.Black,
        FontWeight = FontWeights.Bold,
      };
      textBlockFindingUsages.Inlines.Add(new Run() { Text = "Searching for Usages...", FontWeight = FontWeights.Bold});
      popupGrid.AddRowChild(string.Empty, textBlockFindingUsages);
      var progress = new ProgressBar { Style = myProgressBarStyle, Margin = new Thickness(10, 0, 5, 10), MaxWidth = 300};
      progress.IsIndeterminate = true;
      progress.Visibility = Visibility.Visible;
      popupGrid.AddRowChild(string.Empty, progress);
      // If the popup is already gone, the placeholders stay and no search is started.
      if (lifetime.IsTerminated)
      {
        return;
      }
      // Captures the caller's compilation context so the background search and the later rendering
      // run under the same context.
      var ccc = CompilationContextCookie.GetContext();
      var task = myLocks.Tasks.Create(lifetime, () =>
        {
          using (CompilationContextCookie.GetOrCreate(ccc))
          {
            try
            {
              var searchUsages =
                new SearchDeclaredElementUsagesRequest(typeElement, SearchPattern.REFERENCES |
                                                                    SearchPattern.REDUNDANT,
                                                       typeElement.GetSearchDomain());
              // Uses a null progress indicator; cancellation comes only from the task's
              // cancellation condition below.
              var searchResults = searchUsages.Search(NullProgressIndicator.Instance);
              foreach (var occurrence in searchResults)
              {
                var de = occurrence.GetTypeElement();
                if (de == null)
                {
                  continue;
                }
                // Occurrences whose containing element is not a valid type element are skipped.
                var validTypeElement = de.GetValidDeclaredElement() as ITypeElement;
                if (validTypeElement == null)
                {
                  continue;
                }
                usages.Add(validTypeElement);
              }
            }
            catch (Exception ex)
            {
              ex.ToString();
            }
          }
        }, () => lifetime.IsTerminated || (((IThreading)myLocks).Dispatcher.CheckAccess() == false && myLocks.ContentModelLocks.IsWriteLockRequested), TaskCreationOptions.None,
         new TaskJetProperties { TakeReadLock = true });

      task.ContinueWith(task1 =>
      {
        // The continuation does nothing once the popup lifetime has ended; otherwise it re-enters
        // a read lock before touching PSI.
        if (lifetime.IsTerminated) return;
        myLocks.ExecuteOrQueueReadLock(lifetime, "RenderUsages", () =>
        {
          using (CompilationContextCookie.GetOrCreate(ccc))
          {
            // Drops the last row definition and removes both placeholder children before
            // RenderUsagesCore appends the real rows.
            popupGrid.RowDefinitions.RemoveAt(popupGrid.RowDefinitions.Count - 1);
            popupGrid.Children.Remove(textBlockFindingUsages);
            popupGrid.Children.Remove(progress);
            RenderUsagesCore(typeElement, popupGrid, usages, lifetime);
          }
        });
      }, myLocks.Tasks.GuardedMainThreadScheduler);
      myLocks.Tasks.Start(task);
    }

    /// <summary>
    /// Renders the usages section. It adds nothing for an empty set or a type without a dependency
    /// record. Otherwise it adds a header with two links, "Add All Usages to the Diagram" and "Show
    /// all usages in Find Results window", followed by rows of icon, name link and owning module.
    /// Once i exceeds TypeUsagesLimit, a label reports how many usages remain and the loop stops.
    /// </summary>
    private void RenderUsagesCore(ITypeElement typeElement, Grid popupGrid, ICollection<ITypeElement> usages, Lifetime lifetime)
    {
      if (usages.Count == 0)
      {
        return;
      }
      var nestedGrid = new Grid
      {
        Background = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 0, 0, 10),
      };
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());

      var typeDependencies = myDescriptor.TypeDependenciesGraph.Store.GetTypeDependencies(typeElement);
      if (typeDependencies == null)
      {
        return;
      }

      var ccc = CompilationContextCookie.GetContext();
      AddSectionWithTwoHyperlinks(popupGrid, lifetime, () =>
      {
        using (CompilationContextCookie.GetOrCreate(ccc))
        {
          myDescriptor.AddTypeElements(usages);
        }
      }, "Add All Usages to the Diagram", "Show all usages in Find Results window", () =>
      {
        using (CompilationContextCookie.GetOrCreate(ccc))
        {
          var searchDeclaredElementUsagesRequest = new SearchDeclaredElementUsagesRequest(
            typeElement, SearchPattern.REFERENCES |
                                  SearchPattern.REDUNDANT, typeElement.GetSearchDomain());
          var searchResults = searchDeclaredElementUsagesRequest.Search();
          var descriptor = new SearchUsagesDescriptor(searchDeclaredElementUsagesRequest, searchResults);
          FindResultsBrowserUtil.ShowResults(descriptor);
        }
      }, "Usages");
      var i = 0;
      var type = true;
      foreach (var targetTypeElement in usages)
      {
        if (i > TypeUsagesLimit)
        {
          var more = $"And {usages.Count - TypeUsagesLimit} more usages";
          var usageslabel = new Label
          {
            Background = Brushes.Transparent,
            Foreground = Brushes.DimGray,
            FontStyle = FontStyles.Normal,
            Content = more,
            Margin = new Thickness(25, 2, 2, 3),
          };
          nestedGrid.AddRowChild(string.Empty, usageslabel);
          break;
        }
        // Predefined types are skipped without incrementing i, so they do not use up the row
        // limit.
        var clrTypeName = targetTypeElement.GetClrName();
        if (PredefinedType.IsPredefinedType(clrTypeName))
          continue;
        var link = targetTypeElement.ShortName;
        var hyperlink = new Hyperlink(new Run(link) { FontStyle = FontStyles.Normal});
        // Membership is read when the row is built. Green marks types already on the diagram, and
        // the click handler uses this captured value, not a fresh check.
        var contains = myDescriptor.DisplayedElements.Contains(targetTypeElement);
        if (contains)
        {
          hyperlink.Foreground = Brushes.Green;
        }
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add Usage", () =>
        {
          using (CompilationContextCookie.GetOrCreate(ccc))
          {
            if (contains)
            {
              myDescriptor.Navigate(typeElement);
            }
            myDescriptor.AddTypeElements(new[] { targetTypeElement });
          }
        });
        var namePanel = new TextBlock 
         { 
           HorizontalAlignment = HorizontalAlignment.Left, 
           Margin = new Thickness(0, 1, 0, 1),
        };
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        var icon = targetTypeElement.GetSolution().GetComponent<PsiIconManager>().GetImage(targetTypeElement);
        if (icon != null)
        {
          var iconPresenter = new InlineUIContainer(new ContentPresenter { Content = icon, Margin = new Thickness(15, 0, 0, 0)}) { BaselineAlignment = BaselineAlignment.Center };
          namePanel.Inlines.Add(iconPresenter);
        }
        namePanel.Append(hyperlink);

        // The stripe phase flips once per rendered row, and all three cells of the row share the
        // brush.
        var br = type ? Brushes.Transparent : myAlternativeRowBackground;
        type = !type;
        {
          nestedGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
          var border = new Border { Background = br };
          border.Child = namePanel;
          nestedGrid.AddChild(border);
          border.Set(Grid.ColumnProperty, 0);
          border.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
          var border2 = new Border { Background = br };
          nestedGrid.AddChild(border2);
          border2.Set(Grid.ColumnProperty, 1);
          border2.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
        }


        {
          var oneTextBlock = new TextBlock
          {
            HorizontalAlignment = HorizontalAlignment.Right,
            TextAlignment = TextAlignment.Right,
            Margin = new Thickness(0, 0, 10, 0),
          };
          // Column 2 shows the name and icon of the project or assembly that owns the usage type.
          // The assertion requires that module to be known.
          var containingAssembly = ((IClrDeclaredElement) targetTypeElement).Module.ContainingProjectModule;
          Assertion.AssertNotNull(containingAssembly, "module");
          var assemblyNameText = new RichText(GotoMenuItemUtil.GetModuleName(containingAssembly, false));
          var moduleIcon = Shell.Instance.GetComponent<ProjectModelElementPresentationService>().GetIcon(containingAssembly);
          var assemblyNameRun = new Run((string) assemblyNameText) {Foreground = Brushes.DarkGray};
          var moduleIconPresenter = new InlineUIContainer(new ContentPresenter { Content = moduleIcon, Margin = new Thickness(10, 0, 0, 0) }) { BaselineAlignment = BaselineAlignment.Center };
          oneTextBlock.Inlines.Add(assemblyNameRun);
          oneTextBlock.Inlines.Add(moduleIconPresenter);

          var border3 = new Border { Background = br };
          border3.Child = oneTextBlock;
          nestedGrid.AddChild(border3);
          border3.Set(Grid.ColumnProperty, 2);
          border3.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
        }
        i++;
      }
      popupGrid.AddRowChild(string.Empty, nestedGrid);
    }

    /// <summary>
    /// Adds the title row: the formatted type signature, or "INVALID ELEMENT" when the type is no
    /// longer valid, then a bullet and a "Go to declaration" link that navigates to the type's
    /// declaration.
    /// </summary>
    private void RenderCaption(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      var sourceStyle = PresentationUtil.GetPresentationLanguage(typeElement);
      DeclaredElementPresenterMarking marking;
      var style = XmlDocPresenterUtil.MemberPresentationStyle;
      // Shows the containing type as a namespace-qualified name in the formatted signature.
      style.ShowTypeContainer = TypeContainerStyle.AS_NAMESPACE;
      var text = (typeElement.IsValid() ? DeclaredElementPresenter.Format(sourceStyle, style, typeElement, EmptySubstitution.INSTANCE, out marking) : "INVALID ELEMENT");
      var textBlock = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(15, 10, 10, 3),
      };
      var presenter = new RichTextPresenter(text)
      {
        FontSize = 16, 
        Margin = new Thickness(0, 0, 7, 0),
        Background = Brushes.Transparent, 
        Foreground = new SolidColorBrush(Color.FromRgb(101, 99, 98)),
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left,
      };
      textBlock.Inlines.Add(presenter);
      textBlock.Inlines.Add("•");
      var rightLabel = new TextBlock
      {
        FontSize = 12,
        HorizontalAlignment = HorizontalAlignment.Right,
        TextAlignment = TextAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(7, 0, 0, 0)
      };
      var hyperlink = new Hyperlink(new Run("Go to declaration"));
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Go to Declaratinon", () =>
      {
        typeElement.Navigate(true);
      });
      hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
      rightLabel.Inlines.Add(hyperlink);
      textBlock.Inlines.Add(rightLabel);
      popupGrid.AddRowChild(string.Empty, textBlock);
    }

    /// <summary>
    /// Lists every base type reached through repeated immediate-base lookups as comma-separated
    /// links under a "Base Types" header. Immediate bases are bold. The object class is excluded,
    /// and a base reached twice is shown once.
    /// </summary>
    private void RenderBaseTypes(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      var captionShown = false;
      var baseTypesBlock = new TextBlock { Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin), TextWrapping = TextWrapping.Wrap};
      var isFirst = true;
      var allBaseTypes = new JetHashSet<ITypeElement>();
      SearchAllBaseElements(typeElement.GetPsiServices().Finder, typeElement, 0, (element, i) =>
      {
        var baseTypeElement = element as ITypeElement;
        if (allBaseTypes.Contains(element))
        {
          return false;
        }
        if (baseTypeElement.IsObjectClass())
        {
          return false;
        }
        if (!captionShown)
        {
          // The header is added when the first non-object base is found. Its "Add all" closure
          // captures allBaseTypes, which is complete by the time anyone clicks.
          AddSectionWithOneHyperlink(popupGrid, lifetime, () => myDescriptor.AddTypeElements(allBaseTypes), "Base Types", "Add all Base Types");
          captionShown = true;
        }
        allBaseTypes.Add(baseTypeElement);
        
        var link = element.ShortName;
        var run = new Run(link){FontStyle = FontStyles.Normal};
        // Level 0 means an immediate base of the hovered type, which is why only those runs are
        // bold.
        if (i == 0)
        {
          run.FontWeight = FontWeights.Bold;
        }
        var hyperlink = new Hyperlink(run);
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add base type", () =>
            {
              // The click first navigates the diagram to the popup's own type when the base is
              // already displayed, then asks the descriptor to add it.
              if (myDescriptor.DisplayedElements.Contains(baseTypeElement))
              {
                myDescriptor.Navigate(typeElement);
              }
              myDescriptor.AddTypeElements(new[] { baseTypeElement });
           });
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        if (!isFirst)
        {
          baseTypesBlock.Append(", ");
        }
        isFirst = false;
        baseTypesBlock.Append(hyperlink);
        // Returning true makes SearchAllBaseElements recurse into this base's own bases.
        return true;
      });


      if (captionShown)
      {
        popupGrid.AddRowChild(string.Empty, baseTypesBlock);
      }
    }

    /// <summary>
    /// Adds a section header row: a bold caption, a bullet, and one link whose action runs under a
    /// read lock bound to the popup lifetime. The injections, base types, inheritors and usage-edge
    /// sections all use it. The lock description string is the same for every caller.
    /// </summary>
    private void AddSectionWithOneHyperlink(Grid popupGrid, Lifetime lifetime, Action hyperlinkOnClickHandler, string sectionName, string hyperlinkText)
    {
      var section = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin)
      };
      var caption = new RichTextPresenter(sectionName)
      {
        FontSize = 12,
        Margin = new Thickness(0, 0, 7, 0),
        FontWeight = FontWeights.Bold,
        Background = Brushes.Transparent,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left
      };
      section.Inlines.Add(caption);
      section.Inlines.Add("•");
      var link = new Hyperlink(new Run(hyperlinkText));
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add all Base Types", hyperlinkOnClickHandler);
      link.OnEventC(Hyperlink.ClickEvent, handler);
      var textBlock = new TextBlock
      {
        FontSize = 12,
        HorizontalAlignment = HorizontalAlignment.Right,
        TextAlignment = TextAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(7, 0, 0, 0)
      };
      textBlock.Inlines.Add(link);
      section.Inlines.Add(textBlock);
      popupGrid.AddRowChild(string.Empty, section);
    }

    /// <summary>
    /// Lists the direct inheritors of the type, filtered through TypeDependenciesUtil, as
    /// comma-separated links under a header with an "Add all immediate inheritors" link. The object
    /// class gets no section.
    /// </summary>
    private void RenderInheritors(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      if (typeElement.IsObjectClass())
        return;
      var hasInheritor = false;
      var textBlock = new TextBlock {Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin), TextWrapping = TextWrapping.Wrap};
      var finder = typeElement.GetPsiServices().Finder;
      var immediateInheritors = TypeDependenciesUtil.FilterElements(
        finder.FindImmediateInheritors(typeElement, typeElement.GetSearchDomain(), NullProgressIndicator.Instance));
      var first = true;
      var amount = 0;
      foreach (var inheritor in immediateInheritors)
      {
        // The check runs before amount is incremented, so 71 names are appended before the cutoff.
        // With 100 inheritors the line ends with 71 names followed by ", ... (100 total)".
        if (amount > 70)
        {
          var more = $", ... ({immediateInheritors.Count} total)";
          textBlock.Inlines.Add(more);
          break;
        }
        amount++;
        if (!hasInheritor)
        {
          // The "Add all" link adds the full filtered list, including inheritors beyond the
          // displayed cutoff.
          AddSectionWithOneHyperlink(popupGrid, lifetime, () => myDescriptor.AddTypeElements(immediateInheritors), "Immediate inheritors", "Add all immediate inheritors");
          hasInheritor = true;
        }
        var hyperlink = new Hyperlink(new Run(inheritor.ShortName){FontStyle = FontStyles.Normal});
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add inheritor", () =>
        {
          if (myDescriptor.DisplayedElements.Contains(inheritor))
          {
            myDescriptor.Navigate(typeElement);
          }
          myDescriptor.AddTypeElements(new[] { inheritor });
        });
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        if (!first)
        {
          textBlock.Append(", ");
        }
        first = false;
        textBlock.Append(hyperlink);
      }
      if (hasInheritor)
      {
        popupGrid.AddRowChild(string.Empty, textBlock);
      }
    }

    /// <summary>
    /// Lists the types this type uses, taken from its valid usages dependencies, under a
    /// "References" header. The header has links to add all used types and to show referenced code
    /// in Find Results. The header appears whenever a dependency record exists, even if no usages
    /// follow.
    /// </summary>
    private void RenderReferences(ITypeElement typeElement, Grid popupGrid, Lifetime lifetime)
    {
      var nestedGrid = new Grid
      {
        Background = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 0, 0, 3),
      };
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
      nestedGrid.ColumnDefinitions.Add(new ColumnDefinition());
      var typeDependencies = myDescriptor.TypeDependenciesGraph.Store.GetTypeDependencies(typeElement);
      if (typeDependencies == null)
      {
        return;
      }
      // Only usages dependencies with a still-valid target feed the list and the "add all" action.
      var typeElementsDependencies =
        typeDependencies.TargetsToDependenciesMap.Values.OfType<UsagesDependency>().Where(
          dependency => dependency.TargetTypeElement.IsValid()).ToList();
      var ccc = CompilationContextCookie.GetContext();
      AddSectionWithTwoHyperlinks(popupGrid, lifetime, () =>
      {
        List<ITypeElement> allUsages;
        using (CompilationContextCookie.GetOrCreate(ccc))
        {
          allUsages = typeElementsDependencies.Select(dependency => dependency.TargetTypeElement).ToList();
          myDescriptor.AddTypeElements(allUsages);
        }
      }, "Add all used types to the diagram", "Show all used types in Find Results window", () =>
      {
        using (CompilationContextCookie.GetOrCreate(ccc))
        {
          var referencedCodeRequest = new SearchSymbolReferencedCodeRequest(typeElement);
          var searchOccurrences = referencedCodeRequest.Search();
          var descriptor = new FindReferencedCodeDescriptor(referencedCodeRequest, searchOccurrences);
          FindResultsBrowserUtil.ShowResults(descriptor);
        }
      }, "References");
      // Sorts by usage count in descending order. Targets outside assemblies, such as project
      // types, have their count multiplied by 4. For example, an assembly type used 10 times ranks
      // below a project type used 3 times, since 3 × 4 = 12.
      typeElementsDependencies.Sort((dep1, dep2) =>
      {
        var first = dep1.Usages.Count;
        if (!(((IClrDeclaredElement) dep1.TargetTypeElement).Module.ContainingProjectModule is IAssembly)) first *= 4;
        var second = dep2.Usages.Count;
        if (!(((IClrDeclaredElement) dep2.TargetTypeElement).Module.ContainingProjectModule is IAssembly)) second *= 4;
        return second.CompareTo(first);
      });
      var i = 0;
      var type = true;
      foreach (var typeDependency in typeElementsDependencies)
      {
        if (i > TypeUsagesLimit)
        {
          var more = $"And {typeElementsDependencies.Count - TypeUsagesLimit} more types are used";
          var label = new Label
          {
            Background = Brushes.Transparent,
            Foreground = Brushes.DimGray,
            FontStyle = FontStyles.Normal,
            Content = more,
            Margin = new Thickness(25, 2, 2, 5),
          };
          nestedGrid.AddRowChild(string.Empty, label);
          break;
        }
        var targetTypeElement = typeDependency.TargetTypeElement;
        var clrTypeName = targetTypeElement.GetClrName();
        // Predefined types other than string are skipped without incrementing i, so they do not
        // count toward the row limit.
        if (ShouldBeFilteredOut(clrTypeName))
          continue;
        var link = targetTypeElement.ShortName;
        // Looks up the dependencies recorded for this exact target so the row can show its usage
        // count, such as " ×4", after the name.
        var additionalText = GetAdditionalText(typeDependencies.TargetsToDependenciesMap[targetTypeElement]);
        var additionalTextStr = additionalText.IsNullOrEmpty() ? string.Empty : $" {additionalText}";
        var additionsTextBlock = new TextBlock
        {
          Text = additionalTextStr,
          FontSize = 12,
          FontWeight = FontWeights.SemiBold
        };
        var hyperlink = new Hyperlink(new Run(link){FontStyle = FontStyles.Normal});
        // Green marks targets already on the diagram. The click navigates to the popup's own type
        // when the target is displayed, then adds the target.
        var contains = myDescriptor.DisplayedElements.Contains(targetTypeElement);
        if (contains)
        {
          hyperlink.Foreground = Brushes.Green;
        }
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add Usage",() =>
        {
          if (contains)
          {
            myDescriptor.Navigate(typeElement);
          }
          myDescriptor.AddTypeElements(new[] {targetTypeElement});
        });
        var namePanel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 1, 0, 1) };
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        var icon = targetTypeElement.GetSolution().GetComponent<PsiIconManager>().GetImage(targetTypeElement);
        if (icon != null)
        {
          var iconPresenter = new InlineUIContainer(new ContentPresenter { Content = icon, Margin = new Thickness(15, 0, 0, 0) }) { BaselineAlignment = BaselineAlignment.Center };
          namePanel.Inlines.Add(iconPresenter);
        }
        namePanel.Append(hyperlink);
        namePanel.Inlines.Add(additionsTextBlock);

        nestedGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
        var br = type ? Brushes.Transparent : myAlternativeRowBackground;
        type = !type;
        {
          var border = new Border {Background = br};
          border.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
          border.Child = namePanel;
          nestedGrid.AddChild(border);
          border.Set(Grid.ColumnProperty, 0);
          border.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);


          var border2 = new Border {Background = br};
          nestedGrid.AddChild(border2);
          border2.Set(Grid.ColumnProperty, 1);
          border2.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
        }


        {
          var oneTextBlock = new TextBlock
                                {
                                  HorizontalAlignment = HorizontalAlignment.Right,
                                  TextAlignment = TextAlignment.Right,
                                  Margin = new Thickness(0, 0, 10, 0),
                                };
          var containingAssembly = ((IClrDeclaredElement) targetTypeElement).Module.ContainingProjectModule;
          Assertion.AssertNotNull(containingAssembly, "module");
          var assemblyNameText = new RichText(GotoMenuItemUtil.GetModuleName(containingAssembly, false));
          var moduleIcon =
              Shell.Instance.GetComponent<ProjectModelElementPresentationService>().GetIcon(containingAssembly);
          var assemblyNameRun = new Run((string) assemblyNameText) { Foreground = Brushes.DarkGray };
          var moduleIconPresenter = new InlineUIContainer(new ContentPresenter { Content = moduleIcon, Margin = new Thickness(10, 0, 0, 0) }) { BaselineAlignment = BaselineAlignment.Center };
          oneTextBlock.Inlines.Add(assemblyNameRun);
          oneTextBlock.Inlines.Add(moduleIconPresenter);

          var border3 = new Border {Background = br};
          border3.Child = oneTextBlock;
          nestedGrid.AddChild(border3);
          border3.Set(Grid.ColumnProperty, 2);
          border3.Set(Grid.RowProperty, nestedGrid.RowDefinitions.Count - 1);
        }
        i++;
      }
      popupGrid.AddRowChild(string.Empty, nestedGrid);
    }

    /// <summary>
    /// Returns true for predefined types except string. For example, int is filtered out while
    /// string stays in the references list.
    /// </summary>
    private static bool ShouldBeFilteredOut(IClrTypeName clrTypeName)
    {
      return PredefinedType.IsPredefinedType(clrTypeName) && !clrTypeName.Equals(PredefinedType.STRING_FQN);
    }

    /// <summary>
    /// Adds a section header row with a bold caption and two links separated by bullets. Note the
    /// parameter order: first action, first text, second text, second action, then the section
    /// name. Both actions run under a read lock bound to the popup lifetime.
    /// </summary>
    private void AddSectionWithTwoHyperlinks(Grid popupGrid, Lifetime lifetime, Action firstHyperlinkOnClickHandler, string firstHyperlinkText, string secondHyperlinkText, Action secondHyperlinkHandler, string sectionName)
    {
      var section = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(15, 3, 10, 8)
      };
      var caption = new RichTextPresenter(sectionName)
      {
        FontSize = 12,
        Margin = new Thickness(0, 0, 7, 0),
        FontWeight = FontWeights.Bold,
        Background = Brushes.Transparent,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left
      };
      section.Inlines.Add(caption);
      section.Inlines.Add("•");
      var hyperlink1 = new Hyperlink(new Run(firstHyperlinkText));
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "FirstHandler", firstHyperlinkOnClickHandler);
      hyperlink1.OnEventC(Hyperlink.ClickEvent, handler);
      var textBlock = new TextBlock
      {
        FontSize = 12,
        TextAlignment = TextAlignment.Left,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        Margin = new Thickness(7, 0, 7, 0)
      };
      textBlock.Inlines.Add(hyperlink1);
      section.Inlines.Add(textBlock);
      var textBlock2 = new TextBlock
      {
        Text = "•",
        FontSize = 12,
        TextAlignment = TextAlignment.Left,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        Margin = new Thickness(0, 0, 0, 0),
      };
      section.Inlines.Add(textBlock2);

      var hyperlink = new Hyperlink(new Run(secondHyperlinkText));
      
      RoutedEventHandler handler2 = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "SecondHandler", secondHyperlinkHandler);
      hyperlink.OnEventC(Hyperlink.ClickEvent, handler2);
      var textBlock3 = new TextBlock
      {
        FontSize = 12,
        TextAlignment = TextAlignment.Left,
        HorizontalAlignment = HorizontalAlignment.Left,
        Margin = new Thickness(7, 0, 0, 0)
      };
      textBlock3.Inlines.Add(hyperlink);
      section.Inlines.Add(textBlock3);
      popupGrid.AddRowChild(string.Empty, section);
    }

    /// <summary>
    /// Row cap shared by the usages and references lists.
    /// </summary>
    private static readonly int TypeUsagesLimit = 10;
    /// <summary>
    /// Caps how many member groups the usage edge popup lists before showing "...".
    /// </summary>
    private static int ourMethodsLimit = 10;

    /// <summary>
    /// Returns "×N" for the first usages dependency in the collection, where N is its usage count,
    /// or an empty string when there is none. For example, 4 usages give "×4".
    /// </summary>
    string GetAdditionalText(ICollection<TypeElementsDependency> dependencies)
    {
      foreach (var typeElementsDependency in dependencies)
      {
        var usagesDependency = typeElementsDependency as UsagesDependency;
        if (usagesDependency != null)
          return $"×{usagesDependency.Usages.Count}";
      }
      return string.Empty;
    }

    /// <summary>
    /// Walks base elements depth first. level is the depth, with 0 for immediate bases, and invalid
    /// bases are skipped. The walk descends into a base only when the callback returns true, so the
    /// callback controls pruning.
    /// </summary>
    private void SearchAllBaseElements(IFinder finder, IDeclaredElement declaredElement, int level, Func<IDeclaredElement, int, bool> fProcess)
    {
      var elements = finder.FindImmediateBaseElements(declaredElement, NullProgressIndicator.Instance, false);
      foreach (var element in elements)
      {
        if (!element.IsValid())
          continue;
        if (fProcess(element, level))
        {
          SearchAllBaseElements(finder, element, level + 1, fProcess);
        }
      }
    }

    /// <summary>
    /// Builds an inheritance edge popup: "Source Implements/Inherits Target", with both names
    /// navigating the diagram. A go-to link is added for direct relationships declared in source.
    /// For indirect relationships the types in between are listed.
    /// </summary>
    private UIElement GetInheritanceDependencyContent(TypeElementsDependency dependency, TypesRelationEdge typeRelationEdge, Lifetime lifetime)
    {
      var sourceElement = typeRelationEdge.Source.TypeElement;
      var targetElement = typeRelationEdge.Target.TypeElement;
      if (sourceElement == null || targetElement == null)
      {
        return GetInvalidElementConent();
      }
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ShowGridLines = false,
        MinWidth = 250,
        MaxWidth = 7000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };
      // The verb is chosen by whether the target element is an Interface instance.
      var combineWord = targetElement is Interface ? "Implements" : "Inherits";
      var firstNodeName = typeRelationEdge.Source.Name;
      var secondNodeName = typeRelationEdge.Target.Name;
      var captionTextBlock = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
      };
      var run = new Run(firstNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink = new Hyperlink(run) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(typeRelationEdge.Source.TypeElement)));
      captionTextBlock.Inlines.Add(hyperlink);

      var run2 = new Run($" {combineWord} ") { FontSize = 16, Background = Brushes.Transparent, Foreground = new SolidColorBrush(Color.FromRgb(101, 99, 98)) };
      captionTextBlock.Inlines.Add(run2);

      var run3 = new Run(secondNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink3 = new Hyperlink(run3) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink3.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(typeRelationEdge.Target.TypeElement)));
      var targetTextBlock = new TextBlock { Margin = new Thickness(0, 0, 7, 0) };
      targetTextBlock.Inlines.Add(hyperlink3);
      captionTextBlock.Inlines.Add(targetTextBlock);

      var hyperlink4 = new Hyperlink(new Run("Go to declaration"));
      hyperlink4.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => NavigateToExtendsListService.Navigate(sourceElement, dependency.TargetTypeElement)));
      var goTo = new TextBlock { Margin = new Thickness(7, 0, 0, 0) };
      goTo.Inlines.Add(hyperlink4);
      var inheritanceTypeDependency = dependency as InheritanceTypeDependency;
      // The go-to link opens the source's extends list at the target. It is offered only for
      // non-compiled sources and only when the dependency is immediate or not an
      // InheritanceTypeDependency.
      if (!(sourceElement is ICompiledElement))
      {
        if (inheritanceTypeDependency == null || inheritanceTypeDependency.IsImmediate)
        {
          captionTextBlock.Append("•");
          captionTextBlock.Inlines.Add(goTo);
        }
      }

      popupGrid.AddRowChild(string.Empty, captionTextBlock);
      // For a non-immediate inheritance, the intermediate types are listed below the caption.
      if (inheritanceTypeDependency != null && !inheritanceTypeDependency.IsImmediate)
      {
        RendeIntermediateInheritors(dependency, lifetime, combineWord, popupGrid);
      }
      popupGrid.AddRowChild(string.Empty, new Label { Height = 7, Background = Brushes.Transparent});
      return popupGrid;
    }

    /// <summary>
    /// Adds an "Inherits/Implements through" label and a comma-separated list of the types that sit
    /// between the dependency's source and its target. Each name adds that single type when
    /// clicked. An extra link to add them all appears only when there are more than 3.
    /// </summary>
    private void RendeIntermediateInheritors(TypeElementsDependency dependency, Lifetime lifetime, string inhOrImpl, Grid grid)
    {
      var intermediateLabel = new TextBlock
      {
        Text = $"{inhOrImpl} through",
        Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
        FontWeight = FontWeights.Bold,
      };
      grid.AddRowChild(string.Empty, intermediateLabel);
      var intermediateTextBlock = new TextBlock {Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin), TextWrapping = TextWrapping.Wrap};
      grid.AddRowChild(string.Empty, intermediateTextBlock);
      // Both sets compare type elements with TypeElementComparer, so equal elements from different
      // instances collapse.
      var result = new JetHashSet<ITypeElement>(DeclaredElementEqualityComparer.TypeElementComparer);
      var stack = new JetHashSet<ITypeElement>(DeclaredElementEqualityComparer.TypeElementComparer);
      var targetSource = dependency.SourceTypeElement;
      GetIntermediateElements(dependency.TargetTypeElement, targetSource, result, stack);
      var first = true;
      foreach (var intermediateInheritor in result)
      {
        var hyperlink = new Hyperlink(new Run(intermediateInheritor.ShortName)
        {
          FontStyle = FontStyles.Normal, 
          FontWeight = FontWeights.Bold,
        });
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add inheritor", () =>
          {
            myDescriptor.AddTypeElements(new[] {intermediateInheritor});
          });
        hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
        if (!first)
        {
          intermediateTextBlock.Append(", ");
        }
        first = false;
        intermediateTextBlock.Append(hyperlink);
      }
      if (result.Count > 3)
      {
        var hyperlink2 = new Hyperlink(new Run("Add Intermediate Inheritors to the Diagram"){FontWeight = FontWeights.Bold});
        RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "Add Intermediate Inheritors to the Diagram", () => myDescriptor.AddTypeElements(result));
        hyperlink2.OnEventC(Hyperlink.ClickEvent, handler);
        var intermediateTextBlock2 = new TextBlock
        {
          Margin = new Thickness(10, 10, 5, 10),
          TextWrapping = TextWrapping.Wrap
        };
        intermediateTextBlock2.Inlines.Add(hyperlink2);
        grid.AddRowChild(string.Empty, intermediateTextBlock2);
      }
    }

    /// <summary>
    /// Searches supertypes depth first from currentElement. stack holds the types on the current
    /// path, not counting the starting element. When a supertype equals the target, every type on
    /// the path is copied into result. For example, with D : C, C : B and B : A, the walk from D
    /// toward A reaches A while the stack holds C and B, so result becomes {C, B}.
    /// </summary>
    private void GetIntermediateElements([CanBeNull] ITypeElement targetTypeElement, ITypeElement currentElement, JetHashSet<ITypeElement> result, JetHashSet<ITypeElement> stack)
    {
      var interfacesDeclaredElements = currentElement.GetSuperTypes();
      foreach (var declaredType in interfacesDeclaredElements)
      {
        var derivedTypeElement = declaredType.GetTypeElement();
        if (derivedTypeElement == null)
        {
          continue;
        }
        // The object class listed as a supertype of an interface is ignored, so interface paths do
        // not route through it.
        if (currentElement is IInterface && derivedTypeElement.IsObjectClass())
        {
          continue;
        }
        if (DeclaredElementEqualityComparer.TypeElementComparer.Equals(targetTypeElement, derivedTypeElement))
        {
          result.AddRange(stack);
        }
        else
        {
          stack.Add(derivedTypeElement);
          GetIntermediateElements(targetTypeElement, derivedTypeElement, result, stack);
        }
      }
      // Pops the current element on the way back out, so sibling branches do not inherit this
      // path.
      stack.Remove(currentElement);
    }

    /// <summary>
    /// Builds a usages edge popup. It has a "depends on" caption, then a section with the usage
    /// count and a "Show all usages" link that opens Find Results with the stored occurrences, then
    /// one row per containing member.
    /// </summary>
    private UIElement GetUsagesDependencyContent(UsagesDependency usagesDependency, TypesRelationEdge typeRealtionEdge, Lifetime lifetime)
    {
      if (!usagesDependency.TargetTypeElement.IsValid() || !usagesDependency.SourceTypeElement.IsValid())
      {
        return GetInvalidElementConent();
      }
      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ClipToBounds = true,
        ShowGridLines = false,
        MinWidth = 400,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };

      RenderDependencyEdgeCaption(typeRealtionEdge, popupGrid, lifetime, $" depends on ");

      var solution = usagesDependency.TargetTypeElement.GetSolution();
      var psiServices = solution.GetPsiServices();
      var allResults = usagesDependency.Usages;
      // The search domain is created when the popup is built and captured by the Find Results
      // action.
      var searchDomain = psiServices.SearchDomainFactory.CreateSearchDomain(solution, false);
      var cntWord = NounUtil.ToPluralOrSingular("Usage", allResults.Count);
      var cntString = $"{allResults.Count} {cntWord}";
      AddSectionWithOneHyperlink(popupGrid, lifetime, () =>
      {
        var request = new PredefinedOccurrencesRequest(allResults, usagesDependency.TargetTypeElement, searchDomain);
        var descriptor = new SearchUsagesDescriptor(request, allResults);
        FindResultsBrowserUtil.ShowResults(descriptor);
      }, cntString, "Show all usages");

      var methodsGrid = new Grid
      {
        Background = Brushes.Transparent,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, 0, 0, 10),
      };
      methodsGrid.ColumnDefinitions.Add(new ColumnDefinition());
      popupGrid.AddRowChild(string.Empty, methodsGrid);
      // Occurrences are grouped by their containing member and sorted by group size, descending.
      // Groups without a member are skipped but still occupy a slot before the limit check, since
      // shownMembers only counts rendered rows.
      var memberGroups = usagesDependency.Usages.GroupBy(occurrence => occurrence.GetTypeMember()).ToList();
      // Sorts groups by size in descending order, so the members with the most usages are listed
      // first. For example, groups of 2, 7 and 4 occurrences appear as 7, 4, 2.
      memberGroups.Sort((grouping1, grouping2) => grouping2.Count().CompareTo(grouping1.Count()));
      var shownMembers = 0;
      var light = true;
      foreach (var memberGroup in memberGroups)
      {
        if (shownMembers >= ourMethodsLimit)
        {
          var morelabel = new TextBlock
          {
            Background = Brushes.Transparent,
            Foreground = Brushes.DimGray,
            FontStyle = FontStyles.Normal,
            Text = "...",
            Margin = new Thickness(25, 2, 2, 0),
          };
          popupGrid.AddRowChild(string.Empty, morelabel);
          break;
        }
        var key = memberGroup.Key;
        if (key == null)
        {
          continue;
        }
        PresentUsagesInTypeMember(usagesDependency, key, memberGroup, methodsGrid, lifetime, light);
        light = !light;
        shownMembers++;
      }
      return popupGrid;
    }

    /// <summary>
    /// Adds one member row: icon, formatted member name as a link, and " ×N" with the number of
    /// occurrences in that member. Clicking the link opens the member and highlights just those
    /// occurrences. An envoy that no longer resolves to a type member adds no row.
    /// </summary>
    private void PresentUsagesInTypeMember(UsagesDependency usagesDependency, IDeclaredElementEnvoy containingTypeMember, 
                                           IGrouping<IDeclaredElementEnvoy, IOccurrence> typeMemberGroup, Grid grid, 
                                           Lifetime lifetime, bool light)
    {
      var namePanel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 2, 0, 2) };
      var typeMember = containingTypeMember.GetValidDeclaredElement() as ITypeMember;
      if (typeMember == null) return;
      // Materialized once so the count and the click handler use the same snapshot of occurrences.
      var typeMemberUsages = typeMemberGroup.ToList();
      
      var icon = typeMember.GetSolution().GetComponent<PsiIconManager>().GetImage(typeMember);
      if (icon != null)
      {
        var iconPresenter = new InlineUIContainer(new ContentPresenter { Content = icon, Margin = new Thickness(15, 0, 0, 0) }) { BaselineAlignment = BaselineAlignment.Center };
        namePanel.Inlines.Add(iconPresenter);
      }
      DeclaredElementPresenterMarking marking;
      var language = PresentationUtil.GetPresentationLanguage(typeMember);
      var memberName = (DeclaredElementPresenter.Format(language, TypeDependenciesDiagramWrapper.StyleMemberName, typeMember, out marking));
      var hyperlink = new Hyperlink(new Run(memberName));
      var sourceFile = typeMember.GetSourceFiles().FirstOrDefault();
      // The assertion requires the member to have at least one source file, whose resolve context
      // is used when the link is clicked.
      Assertion.AssertNotNull(sourceFile, "SOURCEFILE");
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateFromPopup", () => HighlightSpecificOccurrences(usagesDependency, typeMember, sourceFile, typeMemberUsages));
      hyperlink.OnEventC(Hyperlink.ClickEvent, handler);
      namePanel.Inlines.Add(hyperlink);
      var countBlock = new TextBlock { Text = $" ×{typeMemberUsages.Count}", FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 10, 0) };
      namePanel.Inlines.Add(countBlock);

      grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
      {
        var br = light ? Brushes.Transparent : myAlternativeRowBackground;
        {
          var border = new Border {Background = br};
          grid.AddChild(border);
          border.Set(Grid.RowProperty, grid.RowDefinitions.Count - 1);
          border.Set(Grid.ColumnProperty, 0);
          border.Child = namePanel;
        }
      }
    }

    /// <summary>
    /// Navigates to the member, then in a separately queued read lock finds its first navigation
    /// declaration and that declaration's project file. It opens a text control on the file's
    /// document and highlights only the given occurrences of the target type. If the declaration
    /// does not belong to a project file, nothing is highlighted.
    /// </summary>
    private void HighlightSpecificOccurrences(UsagesDependency usagesDependency, ITypeMember typeMember, 
                                              [NotNull] IPsiSourceFile sourceFile, ICollection<IOccurrence> typeMemberUsages)
    {
      var solution = sourceFile.GetSolution();
      var shellInstance = Shell.Instance;
      var locks = shellInstance.Locks;
      using (CompilationContextCookie.GetOrCreate(sourceFile.GetResolveContext()))
      {
        typeMember.Navigate(true, null);
      }
      locks.ExecuteOrQueueReadLock("Highlight occurrences in a separate document", () =>
      {
        using (CompilationContextCookie.GetOrCreate(sourceFile.GetResolveContext()))
        {
          var declarations = typeMember.GetNavigationDeclarations();
          var first = declarations.FirstOrDefault();
          Assertion.AssertNotNull(first, "can't get the single declaration");
          var envoy = first.GetProjectModelElementEnvoy();
          Assertion.AssertNotNull(envoy, "projectModelElementEnvoy != null");
          var file = envoy.GetValidProjectElement() as IProjectFile;
          if (file == null)
          {
            return;
          }
          var document = solution.GetComponent<DocumentManager>().GetOrCreateDocument(file);
          Assertion.AssertNotNull(document, "document != null");
          var textControl = shellInstance.GetComponent<ITextControlManager>().CreateSimpleTextControl(document);
          Assertion.AssertNotNull(textControl, "textControl != null");
          var declaredElementInstance = new DeclaredElementInstance(usagesDependency.TargetTypeElement);
          var declaredElementInstances = new[] {declaredElementInstance};
          // The search request targets the dependency's target type within the single source file.
          // It only builds the descriptor, since the occurrences to highlight are passed in
          // directly.
          var request = new SearchSingleFileDeclaredElementRequest(declaredElementInstances, declaredElementInstances, solution.GetComponent<SearchDomainFactory>().CreateSearchDomain(sourceFile));
          var descriptor = new SearchUsagesDescriptor(request, typeMemberUsages);
          shellInstance.GetComponent<HighlightUsagesProvider>().HighlightOccurrences(typeMemberUsages, solution, textControl, descriptor, null);
        }
      });
    }

    /// <summary>
    /// Adds a caption row "Source &lt;middleText&gt; Target" in which each node name navigates the
    /// diagram to that node's type element. middleText carries its own surrounding spaces.
    /// </summary>
    private void RenderDependencyEdgeCaption(TypesRelationEdge typeRelationEdge, Grid grid, Lifetime lifetime, string middleText)
    {
      var firstNodeName = typeRelationEdge.Source.Name;
      var secondNodeName = typeRelationEdge.Target.Name;
      var captionTextBlock = new TextBlock
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(15, 10, 10, 3),
      };
      var run = new Run(firstNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink = new Hyperlink(run) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(typeRelationEdge.Source.TypeElement)));
      captionTextBlock.Inlines.Add(hyperlink);

      var run2 = new Run(middleText) { FontSize = 16, Background = Brushes.Transparent, Foreground = new SolidColorBrush(Color.FromRgb(101, 99, 98)) };
      captionTextBlock.Inlines.Add(run2);

      var run3 = new Run(secondNodeName) { FontSize = 16, Background = Brushes.Transparent };
      var hyperlink3 = new Hyperlink(run3) { Foreground = new SolidColorBrush(Color.FromRgb(0, 156, 0)), };
      hyperlink3.OnEventC(Hyperlink.ClickEvent, (sender, args) => myLocks.ExecuteOrQueueReadLock(lifetime, "NavigateOnDiagram", () => myDescriptor.Navigate(typeRelationEdge.Target.TypeElement)));
      captionTextBlock.Inlines.Add(hyperlink3);
      grid.AddRowChild(string.Empty, captionTextBlock);
    }

    /// <summary>
    /// An aggregation edge shows the dependency's SourceDeclaredElement through the shared rich
    /// presentation, as injection edges do.
    /// </summary>
    private UIElement GetAggregationDependencyContent(TypeElementsDependency dependency, TypesRelationEdge typeRelationEdge, Lifetime lifetime)
    {
      var declaredAssessor = dependency.SourceDeclaredElement;
      return GetRichDeclaredElementPresentation(declaredAssessor);
    }

    /// <summary>
    /// Renders a declared element as a large signature with its name recolored and underlined,
    /// followed by a "Go to declaration" link. A null or invalid element yields the invalid-element
    /// message.
    /// </summary>
    private UIElement GetRichDeclaredElementPresentation([CanBeNull] IClrDeclaredElement declaredElement)
    {
      if (declaredElement == null)
        return GetInvalidElementConent();
      if (!declaredElement.IsValid())
        return GetInvalidElementConent();

      var popupGrid = new Grid
      {
        Background = myDefaultBackground,
        ShowGridLines = false,
        MinWidth = 150,
        MaxWidth = 1000,
        HorizontalAlignment = HorizontalAlignment.Stretch,
      };

      var nestedGrid = new TextBlock
      {
        Background = myDefaultBackground,
        MinWidth = 450,
        MaxWidth = 1000,
        Margin = new Thickness(LeftMargin + 3, TopMargin + 3, RightMargin + 3, BottomMargin + 3),
      };

      var sourceStyle = PresentationUtil.GetPresentationLanguage(declaredElement);
      DeclaredElementPresenterMarking marking;
      var style = XmlDocPresenterUtil.MemberPresentationStyle;
      style.ShowTypeContainer = TypeContainerStyle.AS_NAMESPACE;
      var richText = (RichText)DeclaredElementPresenter.Format(sourceStyle, style, declaredElement, EmptySubstitution.INSTANCE, out marking);
      // SetStyle takes start and length, so `to` is the name range's length. For example,
      // NameRange 12..18 restyles 6 characters starting at offset 12.
      int to = marking.NameRange.EndOffset - marking.NameRange.StartOffset;
      richText.SetStyle(new TextStyle { ForegroundColor = System.Drawing.Color.FromArgb(0, 156, 0), FontStyle = System.Drawing.FontStyle.Underline }, marking.NameRange.StartOffset, to);

      var presenter = new RichTextPresenter(richText)
      {
        FontSize = 16,
        Background = Brushes.Transparent,
        Foreground = Brushes.Black,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Left,
        TextAlignment = TextAlignment.Left,
        Margin = new Thickness(0, 0, 7, 0),
      };

      nestedGrid.Inlines.Add(presenter);
      nestedGrid.Append("•");
      var goTo = new TextBlock
       {
         HorizontalAlignment = HorizontalAlignment.Right,
         TextAlignment = TextAlignment.Right,
         VerticalAlignment = VerticalAlignment.Center,
         Margin = new Thickness(7, 0, 0, 0),
         FontSize = 12,
       };
      var hyperlink4 = new Hyperlink(new Run("Go to declaration") { FontWeight = FontWeights.Bold });
      // This handler is bound to the descriptor's lifetime, because this method receives no popup
      // lifetime.
      RoutedEventHandler handler = (sender, args) => myLocks.ExecuteOrQueueReadLock(myDescriptor.DescriptorLifetime, "Go to Declaratinon", () =>
      {
        declaredElement.Navigate(true);
      });
      hyperlink4.OnEventC(Hyperlink.ClickEvent, handler);
      goTo.Inlines.Add(hyperlink4);
      nestedGrid.Inlines.Add(goTo);
      popupGrid.AddRowChild(string.Empty, nestedGrid);

      return popupGrid;
    }
  }
}
