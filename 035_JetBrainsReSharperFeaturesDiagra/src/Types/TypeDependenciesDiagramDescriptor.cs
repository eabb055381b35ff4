/*
 * Hosts an interactive diagram of type dependencies and keeps three things in step: the set of
 * displayed type elements, the source graph built from them, and the view model graph drawn on the
 * canvas. Additions arrive from drops, the type picker and "add referenced" commands, and go
 * through undoable actions. Those actions call back into AddTypeElementsCore, AddElementsCore or
 * RemoveElement. Each change is followed by ApplyGrouping and then UpdateCanvas. UpdateCanvas
 * diffs the source graph against the view model graph, honouring the dependency-kind filter and
 * hiding transitive edges. The grouping choice is persisted in solution-scoped settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.Actions.DefaultImpl.Undo;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.Diagramming.API.Unhandled;
using JetBrains.Application.UI.Diagramming.DefaultImpl.NodeElements;
using JetBrains.Application.UI.Diagramming.ViewModelBasedImpl;
using JetBrains.Application.UI.Framework;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.Resources.BuildActions;
using JetBrains.UI.Utils;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.DocumentManagers;
using JetBrains.DocumentModel;
using JetBrains.DocumentModel.MiscViews;
using JetBrains.HabitatDetector;
using JetBrains.Interop.WinApi;
using JetBrains.Platform.VisualStudio.HabitatDetector;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.ProjectsHost;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types.Actions;
using JetBrains.ReSharper.Features.Diagramming.Types.GraphActions;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Caches;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.DataContext;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl.TextControlsManagement;
using JetBrains.UI.DataContext;
using JetBrains.UI.Extensions;
using JetBrains.UI.RichText;
using JetBrains.UI.Utils;
using JetBrains.UI.WpfEx;
using JetBrains.UI.WpfEx.Extensions;
using JetBrains.Util;
using yWorks.Canvas;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Model;
using yWorks.Support;
using yWorks.Support.Extensions;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Model;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
	/// <summary>
	/// Descriptor for one open type dependencies diagram. It owns the displayed-elements set and
	/// the current source graph, and sets up UI hooks that live as long as the descriptor lifetime.
	/// </summary>
	public class TypeDependenciesDiagramDescriptor : DiagramDescriptorBase
	{
		[NotNull] private readonly IShellLocks myLocks;
		[NotNull] private readonly IUIApplication myUIApplication;
		[NotNull] private readonly ISolution mySolution;
		[NotNull] private readonly GraphGroupingManager myGraphGroupingManager;
		/// <summary>
		/// Decides whether a newly added group node starts collapsed. It is never null, because the
		/// constructor substitutes a function that always answers false.
		/// </summary>
		[NotNull] private readonly Func<IDiagramGroupNode, IDiagramGraph, bool> myShouldInitiallyCollapseFunc;

		[NotNull] private readonly TypeDependenciesSearcher myTypeDependenciesSearcher;
		[NotNull] private readonly TypeDependenciesDiagramManager myTypeDependenciesDiagramManager;

		[NotNull] private readonly IDragDropHelper myDragDropHelper;

		/// <summary>
		/// Dependency kinds whose edges may appear on the canvas. Edges of any other kind stay in
		/// the source graph but are kept out of the view model graph.
		/// </summary>
		[NotNull] private readonly JetHashSet<TypeElementDependencyType> myEntitiesFilter =
			new JetHashSet<TypeElementDependencyType>();

		/// <summary>
		/// Null until InitTypeChooser finds its host frame, and reset to null when the descriptor
		/// lifetime ends. That is why every use goes through a null-conditional call.
		/// </summary>
		[CanBeNull] private CompletionPickerEditWpf myCompletionPickerEdit;
		/// <summary>
		/// Type elements the user asked to see. The source graph is rebuilt or extended from this
		/// set, so RemoveElement and RemoveRecursive must keep it in step with the graph nodes.
		/// </summary>
		[NotNull] private JetHashSet<ITypeElement> myDisplayedElements;
		[NotNull] private DiagramTypeChooser myTypeChooser;
		[NotNull] private GroupingId myGroupingId;

		[NotNull] private readonly IMainWindowPopupWindowContext myMainWindowPopupWindowContext;

		public TypeDependenciesDiagramDescriptor(LifetimeDefinition definition,
			IUIApplication uiApplication,
			ISolution solution, TypesDependenciesGraph typeDependenciesGraph,
			TypeDependenciesDiagramWrapper wrapper,
			IActionManager actionManager,
			IActionBarManager actionBarManager,
			GraphGroupingManager graphGroupingManager,
			IMainWindowPopupWindowContext mainWindowPopupWindowContext,
			Func<IDiagramGroupNode, IDiagramGraph, bool> shouldInitiallyCollapseFunc = null)
			: base(wrapper, actionManager, definition, actionBarManager, uiApplication.ShellLocks)
		{
			myUIApplication = uiApplication;
			myLocks = uiApplication.ShellLocks;
			mySolution = solution;
			myGraphGroupingManager = graphGroupingManager;
			TypeDependenciesGraph = typeDependenciesGraph;
			// Without a supplied rule, groups are never collapsed initially.
			myShouldInitiallyCollapseFunc = shouldInitiallyCollapseFunc ?? ((node, graph) => false);
			// Seeds the displayed set from the graph passed in. Only nodes that are type element
			// nodes with a non-null element contribute, so group nodes are skipped.
			myDisplayedElements = TypeDependenciesGraph.Nodes.SelectNotNull(node => (node as ITypeElementNode)?.TypeElement).ToHashSet();
			myTypeDependenciesSearcher = solution.GetComponent<TypeDependenciesSearcher>();
			myTypeDependenciesDiagramManager = solution.GetComponent<TypeDependenciesDiagramManager>();
			myDragDropHelper = Shell.Instance.GetComponent<IDragDropHelper>();
			myMainWindowPopupWindowContext = mainWindowPopupWindowContext;

			// With no graph control there is no UI to hook. Data rules, drop, delete and key
			// handlers and the type picker are all left out, but the filter and grouping are still
			// set up.
			if (YFilesWrapper.GraphControl != null)
			{
				InitControl(definition, wrapper);
				InitTypeChooser();
			}

			BuildFilter();
			YFilesWrapper.PrintCurrentTime();

			var curGroupingName = myUIApplication.Settings
				.BindToContextTransient(ContextRange.Smart(mySolution.ToDataContext()))
				.GetValue((TypeDiagramSettings s) => s.GroupingName);
			// An empty or unrecognised stored grouping name makes FromString return null, and the
			// diagram then falls back to no grouping.
			myGroupingId = GroupingId.FromString(curGroupingName) ?? ArchitectureGroupings.None;
		}
		
		[CanBeNull]
		public TypeDependenciesDiagramWrapper TypeDiagramWrapper => YFilesWrapper as TypeDependenciesDiagramWrapper;

		[NotNull]
		public ICollection<ITypeElement> DisplayedElements => myDisplayedElements;

		[NotNull]
		public TypesDependenciesGraph TypeDependenciesGraph { get; private set; }

		[NotNull]
		public ISolution Solution => mySolution;

		[NotNull]
		public ICollection<TypeElementDependencyType> EntitiesFilter => myEntitiesFilter;

		/// <summary>
		/// Forwards to the wrapper. The getter and setter dereference the cast result directly, so
		/// they need YFilesWrapper to actually be a TypeDependenciesDiagramWrapper.
		/// </summary>
		public bool LayoutingLocked
		{
			get { return TypeDiagramWrapper.LayoutingLocked; }
			set { TypeDiagramWrapper.LayoutingLocked = value; }
		}

		public bool DragNDropAllowed
		{
			get { return TypeDiagramWrapper.ReparentingAllowed; }
			set { TypeDiagramWrapper.ReparentingAllowed = value; }
		}

		[NotNull]
		public GroupingId GroupingId
		{
			get => myGroupingId;
			// Setting the value that is already current does nothing. A new value is written back
			// to the solution-scoped settings, so the next diagram opened in this solution starts
			// with it. This setter does not regroup the graph; callers must call ApplyGrouping and
			// UpdateCanvas themselves.
			set
			{
				if (myGroupingId == value)
					return;
				myGroupingId = value;
				myUIApplication.Settings
					.BindToContextTransient(ContextRange.Smart(mySolution.ToDataContext()))
					.SetValue((TypeDiagramSettings s) => s.GroupingName, myGroupingId.ToString());
			}
		}

		private void InitControl([NotNull] LifetimeDefinition definition, TypeDependenciesDiagramWrapper wrapper)
		{
			// Registers data rules so that actions invoked on the diagram can see the selected
			// project folders, assemblies, types and namespaces as project model and declared
			// elements.
			YFilesWrapper.GraphControl.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(
				DescriptorLifetime, GetDataRulesEventArgs.GetDataRulesEvent,
				(sender, args) =>
					args.DataRules.AddRule("ProjectModelElementsFromDiagram",
						ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS,
						GetProjectModelElement));
			YFilesWrapper.GraphControl.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(
				DescriptorLifetime, GetDataRulesEventArgs.GetDataRulesEvent,
				(sender, args) => args.DataRules.AddRule("DeclaredElementsFromDiagram",
					PsiDataConstants.DECLARED_ELEMENTS,
					GetDeclaredElements));
			// The drop handler is attached now and detached automatically when the lifetime ends.
			definition.Lifetime.AddBracket(() => wrapper.OnDrop += WrapperOnDrop,
				() => wrapper.OnDrop -= WrapperOnDrop);
			// Deleting items on the canvas is turned into an undoable removal action, not a direct
			// graph edit.
			YFilesWrapper.ItemDeletedSignal.Advise(definition.Lifetime, RemoveSelectedItems);

			YFilesWrapper.GraphControl.KeyDown += GraphControl_KeyDown;
			definition.Lifetime.AddAction(() => { YFilesWrapper.GraphControl.KeyDown -= GraphControl_KeyDown; });
		}

		/// <summary>
		/// Data rule provider. A value already present in the data context takes precedence.
		/// Otherwise it collects type elements and namespaces from the current canvas selection. An
		/// empty result yields null, so the rule supplies nothing instead of an empty array.
		/// </summary>
		private ICollection<IDeclaredElement> GetDeclaredElements(IDataContext dataContext)
		{
			if (mySolution == null)
				return null;
			using (ReadLockCookie.Create())
			{
				var declaredElements = dataContext.GetData(PsiDataConstants.DECLARED_ELEMENTS);
				if (declaredElements != null)
					return declaredElements;
			}

			var selection = YFilesWrapper.Selection;
			var elements = new List<IDeclaredElement>();
			foreach (IInputModeItem item in selection)
			{
				if (item.Tag is ITypeElementNode typeElementNode)
				{
					var typeElement = typeElementNode.TypeElement;
					if (typeElement == null)
						continue;
					elements.Add(typeElement);
				}

				if (item.Tag is NamespaceGroupNode namespaceGroupNode)
				{
					elements.Add(namespaceGroupNode.Namespace);
				}
			}

			return elements.IsEmpty() ? null : elements.ToArray();
		}

		/// <summary>
		/// Default filter shows three dependency kinds: usages, aggregation and inheritance.
		/// </summary>
		private void BuildFilter()
		{
			myEntitiesFilter.Add(TypeElementDependencyType.Usages);
			myEntitiesFilter.Add(TypeElementDependencyType.Aggregation);
			myEntitiesFilter.Add(TypeElementDependencyType.Inheritance);
		}

		private void RemoveSelectedItems(ICollection<IDiagramGraphElement> selectedItems)
		{
			// Runs under a read lock because the removal action touches PSI elements. The work is
			// queued if the lock is not available right away, and it is dropped if the descriptor
			// lifetime ends first.
			myLocks.ExecuteOrQueueReadLock(DescriptorLifetime, "Remove Selected",
				() =>
				{
					var action = new RemoveTypeElementAction(selectedItems, this);

					UndoHelper.DoActionAndPush(action);
				});
		}

		/// <summary>
		/// Collects empty groups, groups whose nested elements are all already marked for removal,
		/// and nodes whose PSI element is no longer valid. It removes them from the source graph
		/// and then lets the graph drop anything else invalid. The canvas is not updated here.
		/// </summary>
		public void ClearEmptyFoldersAndInvalidElements()
		{
			var elementsToRemove = new List<IDiagramGraphElement>();
			// Groups are visited in Level order so that a group can see which of its nested groups
			// were marked earlier in this pass.
			foreach (var group in TypeDependenciesGraph.GroupNodes.OrderBy(node => node.Level))
			{
				if (group.NestedElements.IsEmpty())
				{
					elementsToRemove.Add(group);
				}
				
				if (group.NestedElements.Except(elementsToRemove).IsEmpty())
				{
					elementsToRemove.Add(group);
				}
			}
			foreach (var node in TypeDependenciesGraph.Nodes)
			{
				if (node is IDeclaredElementNode nodeHasPsiElement && !nodeHasPsiElement.IsPsiValid())
				{
					elementsToRemove.Add(nodeHasPsiElement);
				}
			}

			foreach (var elementToRemove in elementsToRemove)
			{
				TypeDependenciesGraph.RemoveElement(elementToRemove);
			}

			TypeDependenciesGraph.CleanInvalid();
		}

		/// <summary>
		/// Makes the displayed set equal to the given collection. This can push up to two undo
		/// entries: one action adds the missing elements and a second removes the extra ones. For
		/// example, if {A, B} is displayed and {B, C} is requested, C is added and A's node is
		/// removed. Elements with no node in the graph are simply not removed.
		/// </summary>
		public void ShowOnlyTheseTypeElements([NotNull] ICollection<ITypeElement> typeElementsToShow)
		{
			var newTypeElements = new LocalList<ITypeElement>();
			foreach (var typeElement in typeElementsToShow)
			{
				if (!myDisplayedElements.Contains(typeElement))
				{
					newTypeElements.Add(typeElement);
				}
			}

			if (newTypeElements.Any())
			{
				var addAction = new AddElementAction(newTypeElements.ResultingList(), this);
				UndoHelper.DoActionAndPush(addAction);
			}

			var elementsToRemove =
				myDisplayedElements
					.Except(typeElementsToShow)
					.SelectNotNull(element => TypeDependenciesGraph.GetTypeElementNode(element))
					.ToList<IDiagramGraphElement>();
			if (elementsToRemove.Any())
			{
				var removeAction = new RemoveTypeElementAction(elementsToRemove, this);
				UndoHelper.DoActionAndPush(removeAction);
			}
		}

		/// <summary>
		/// Typing a plain letter over the canvas moves focus to the type picker, so the user can
		/// start searching for a type straight away. Any key combination with Ctrl, Shift or Alt is
		/// left to other handlers.
		/// </summary>
		private void GraphControl_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = false;
			var key = (int) e.Key;
			// GetKeyState returns a negative value while a key is held down, so this reads the
			// live modifier state rather than the state carried by the event.
			var isModifierKeys = User32Dll.GetKeyState((int) VKeyCode.Control) < 0 ||
			                     User32Dll.GetKeyState((int) VKeyCode.Shift) < 0 ||
			                     User32Dll.GetKeyState((int) VKeyCode.Alt) < 0;
			if (isModifierKeys)
			{
				e.Handled = false;
				return;
			}

			// Letter
			if (key >= 44 && key <= 69)
			{
				myCompletionPickerEdit?.Focus();
			}
		}

		/// <summary>
		/// Rebuilds the whole source graph from the displayed elements, after first dropping
		/// elements that are no longer valid. The search runs as a cancellable background task once
		/// the caches are ready. If it is cancelled, the current graph and canvas stay as they
		/// were.
		/// </summary>
		public void FullRefresh()
		{
			YFilesWrapper.ReInitColorsAndStyles();
			myDisplayedElements = myDisplayedElements.Where(element => element.IsValid()).ToHashSet();

			var taskExecutor = Shell.Instance.GetComponent<UITaskExecutor>().FreeThreaded;

			var typesDependenciesManager = mySolution.GetComponent<TypeDependenciesDiagramManager>();
			TypesDependenciesGraph typeInheritanceGraph = null;
			bool isTaskSucceeded;
			using (CommitCookie.AssertCommitted(mySolution).WaitForCaches("Search", "Cancel"))
			{
				isTaskSucceeded = taskExecutor.ExecuteTask("Search", TaskCancelable.Yes,
					pro =>
					{
						ReadLockCookie.Execute(() =>
						{
							using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
							{
								pro.TaskName =
									"Rebuild Type Dependencies Map".Decapitalize().FormatEx();
								typeInheritanceGraph =
									typesDependenciesManager.BuildTypesDiagramGraph(myDisplayedElements, pro);
							}
						});
					});
			}

			if (isTaskSucceeded)
			{
				// The new graph shares no elements with the old canvas. So the yFiles graph is
				// cleared, and the undo stack is cleared too, because its actions refer to the old
				// graph. Passing 0 as the previous node count lays the canvas out from scratch.
				TypeDependenciesGraph = typeInheritanceGraph;
				YFilesWrapper.ClearGraph();
				UndoHelper.ClearStack();
				ApplyGrouping();
				UpdateCanvas(0, doNotLayout: false);
			}

			YFilesWrapper.PrintCurrentTime();
		}

		/// <summary>
		/// Places a type completion picker into the frame named "GraphControlTypeChooser" if the
		/// control template contains one. The picker's settings come from a DiagramTypeChooser
		/// bound to this descriptor. When the lifetime ends, the picker is detached from the frame.
		/// </summary>
		protected void InitTypeChooser()
		{
			var typeChooserStackPanel = YFilesControl.FindDescendant(o =>
				o is Frame frame &&
				frame.Name == "GraphControlTypeChooser") as Frame;
			if (typeChooserStackPanel != null)
			{
				myCompletionPickerEdit = new CompletionPickerEditWpf(
					Shell.Instance.GetComponent<CompletionPickerEditComponents>(), mySolution)
				{
					Width = 300,
					Height = 25,
					Background = Brushes.Transparent
				};
				myTypeChooser = new DiagramTypeChooser(this, DescriptorLifetime, mySolution,
					LibrariesFlag.APPLICATION, KnownLanguage.ANY, myLocks, myMainWindowPopupWindowContext);
				myCompletionPickerEdit.Settings.Value = myTypeChooser.Settings;
				myCompletionPickerEdit.HideTreeButton();
				typeChooserStackPanel.Content = myCompletionPickerEdit;
				DescriptorLifetime.AddAction(() =>
				{
					typeChooserStackPanel.Content = null;
					myCompletionPickerEdit = null;
				});
			}
		}

		/// <summary>
		/// Accepts three kinds of drop data. Project items are mapped to files and then to the
		/// types they declare. Referenced projects contribute every type they contain. Plain text
		/// is treated as a type short name, looked up in the file of the last focused editor. Each
		/// path does its PSI work inside a queued read lock and ends in an undoable
		/// AddTypeElements.
		/// </summary>
		private void WrapperOnDrop(object sender, DragEventArgs e)
		{
			var typeElements = new List<ITypeElement>();
			var stringPaths =
				myDragDropHelper.GetDroppedFiles(DefaultDragDropHelper.CF_VSSTGPROJECTITEMS, e.Data);
			if (stringPaths.Any())
			{
				myLocks.ExecuteOrQueueReadLock("Incremental update types graph", () =>
				{
					var fileSystemPaths = new JetHashSet<FileSystemPath>();
					foreach (var path in stringPaths)
					{
						// Each dropped entry is a '|'-separated string, and only its last segment
						// is used as the file path. For "a|b|c" only "c" is parsed, and entries
						// that do not parse to a path are skipped.
						var data = path.Split('|');
						var projectItemPathPart = data.Last();
						var projectItemPath = FileSystemPath.TryParse(projectItemPathPart);
						if (!projectItemPath.IsEmpty)
						{
							fileSystemPaths.Add(projectItemPath);
						}
					}

					var elementsCollector = new TypeElementsCollector(null);
					foreach (var fileSystemPath in fileSystemPaths)
					{
						var projectItems = mySolution.FindProjectItemsByLocation(fileSystemPath);
						foreach (var projectItem in projectItems)
						{
							projectItem.Accept(elementsCollector);
						}
					}

					typeElements = elementsCollector.TypeElements.Where(TypeDependenciesUtil.FilterTypeElement).ToList();
					AddTypeElements(typeElements);
				});
			}

			stringPaths = myDragDropHelper.GetDroppedFiles(DefaultDragDropHelper.CF_VSREFPROJECTS, e.Data);
			if (stringPaths.Any())
			{
				myLocks.ExecuteOrQueueReadLock("Incremental update types graph", () =>
				{
					var elementCollector = new TypeElementsCollector(null);
					foreach (var path in stringPaths)
					{
						var data = path.Split('|');
						var projectGuidPart = data.First();
						// Here the first segment must be a project GUID. The Guid constructor
						// throws a FormatException on anything else.
						var projectGuid = new Guid(projectGuidPart);
						var projects = Solution.GetProjectsByGuid(projectGuid);
						foreach (var project in projects)
						{
							project.Accept(elementCollector);
						}
					}

					typeElements = elementCollector.TypeElements.Where(TypeDependenciesUtil.FilterTypeElement).ToList();
					AddTypeElements(typeElements);
				});
				// Returning here means that dropping referenced projects never also runs the
				// text-drop path below. A project-item drop has no such return, so it can still
				// reach the text check.
				return;
			}

			var textData = e.Data.GetData("Text") as string;
			if (textData != null)
			{
				var textControlManager = Shell.Instance.GetComponent<TextControlManager>();
				var activeTextControl = textControlManager.LastFocusedTextControl.Value;
				if (activeTextControl == null)
					return;

				var documentManager = Solution.GetComponent<DocumentManager>();
				var projectFile = documentManager.GetProjectFile(activeTextControl.Document);

				myLocks.ExecuteOrQueueReadLock("Drop from text control", () =>
				{
					var sourceFile = projectFile.ToSourceFile();
					if (sourceFile != null)
					{
						var symbolsCache = Solution.GetPsiServices().Symbols;
						var symbolScope = symbolsCache.GetSymbolScope(LibrarySymbolScope.FULL, false);
						var elements = symbolScope.GetElementsByShortName(textData);
						// The text only counts if a type with that short name is declared in the
						// same project file as the editor's document. Otherwise nothing is added,
						// although AddTypeElements is still called with whatever the list holds.
						var typeElement =
							elements.FirstOrDefault(element =>
								element.GetSourceFiles()
									.SelectNotNull(file => file.ToProjectFile())
									.Any(file => file == projectFile)) as ITypeElement;
						if (typeElement != null)
							typeElements.Add(typeElement);
					}

					AddTypeElements(typeElements);
				});
			}
		}

		/// <summary>
		/// Expands the source groups to their leaf type nodes. The manager then adds dependencies
		/// on the referenced modules into the graph, and the types it reports back are added
		/// through the usual undoable path.
		/// </summary>
		public void AddExternalModulesDependencies([NotNull] ICollection<IDiagramGroupNode> sourceNodes,
			[NotNull] ICollection<IModule> referencedModules)
		{
			var sourceTypeElementNodes = GetOnlylLeafAndAllNested(sourceNodes).OfType<ITypeElementNode>().ToList();
			var addedTypeElements =
				myTypeDependenciesDiagramManager.AddExternalModuleDependencies(sourceTypeElementNodes,
					TypeDependenciesGraph, referencedModules);
			AddTypeElements(addedTypeElements);
		}

		/// <summary>
		/// Drops elements that fail the type filter, then wraps the rest in an undoable action. The
		/// action performs the real work through AddTypeElementsCore, so redo and undo stay
		/// consistent.
		/// </summary>
		public void AddTypeElements([NotNull] ICollection<ITypeElement> newTypeElements)
		{
			var addedTypeElements = newTypeElements.Where(TypeDependenciesUtil.FilterTypeElement).ToList();

			var action = new AddElementAction(addedTypeElements, this);
			UndoHelper.DoActionAndPush(action);
		}

		/// <summary>
		/// Core of adding types, reachable only under the reentrancy guard. It prunes invalid
		/// elements, adds the filtered new ones to the displayed set, and searches dependencies of
		/// only the new elements into the shared store. It then updates the graph from the store.
		/// If the search is cancelled the method returns early, without regrouping or redrawing,
		/// but the displayed set already contains the new elements.
		/// </summary>
		internal void AddTypeElementsCore([NotNull] ICollection<ITypeElement> newTypeElements)
		{
			myLocks.ReentrancyGuard.AssertGuarded();
			myDisplayedElements.RemoveWhere(element => !element.IsValid());
			newTypeElements = TypeDependenciesUtil.FilterElements(newTypeElements);
			myDisplayedElements.AddRange(newTypeElements);

			var store = TypeDependenciesGraph.Store;
			var taskExecutor = Shell.Instance.GetComponent<UITaskExecutor>().SingleThreaded;
			using (CommitCookie.AssertCommitted(mySolution).WaitForCaches("Search", "Cancel"))
			{
				var isTaskSucceeded = taskExecutor.ExecuteTask("Search", TaskCancelable.Yes,
					pro =>
					{
						ReadLockCookie.Execute(() =>
						{
							pro.TaskName = "Update Type Dependencies Map".Decapitalize().FormatEx();
							myTypeDependenciesSearcher.Execute(store, newTypeElements, pro);
						});
					});

				if (!isTaskSucceeded)
					return;

				myTypeDependenciesDiagramManager.UpdateGraph(store, TypeDependenciesGraph, myDisplayedElements);
			}

			GC.Collect(3, GCCollectionMode.Forced);

			ApplyGrouping();
			UpdateCanvas();
		}

		/// <summary>
		/// Gathers type elements from the given type nodes and from the direct children of the
		/// given groups, then adds them through AddTypeElementsCore. Type nodes inside nested
		/// groups are not collected.
		/// </summary>
		internal void AddElementsCore([NotNull] ICollection<IDiagramGraphElement> newElements)
		{
			myLocks.ReentrancyGuard.AssertGuarded();
			var newTypeElements = new List<ITypeElement>();
			foreach (var element in newElements)
			{
				if (element is ITypeElementNode typeElementNode)
				{
					newTypeElements.Add(typeElementNode.TypeElement);
				}

				if (element is IDiagramGroupNode groupNode)
				{
					foreach (var nestedElement in groupNode.NestedElements)
					{
						if (nestedElement is ITypeElementNode nestedTypeElementNode)
						{
							newTypeElements.Add(nestedTypeElementNode.TypeElement);
						}
					}
				}
			}

			AddTypeElementsCore(newTypeElements);
		}

		protected override string GetActionGroupName()
		{
			return "TypesDependenciesGraphToolbar";
		}

		/// <summary>
		/// Data rule provider like GetDeclaredElements, but for project folders and assemblies from
		/// the selected group nodes. Folders that are no longer valid are skipped, and an empty
		/// result yields null.
		/// </summary>
		[CanBeNull]
		protected IProjectModelElement[] GetProjectModelElement(IDataContext dataContext)
		{
			if (mySolution == null)
				return null;
			var projectModelElements = dataContext.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
			if (projectModelElements != null)
				return projectModelElements;

			var selection = YFilesWrapper.Selection;
			var elements = new List<IProjectModelElement>();
			foreach (IInputModeItem item in selection)
			{
				if (item.Tag is ProjectFolderGroupNode projectFolderGroupNode)
				{
					if (!projectFolderGroupNode.ProjectFolder.IsValid())
						continue;
					elements.Add(projectFolderGroupNode.ProjectFolder);
				}

				if (item.Tag is AssemblyGroupNode assemblyGroupNode)
				{
					elements.Add(assemblyGroupNode.Assembly);
				}
			}

			return elements.IsEmpty() ? null : elements.ToArray();
		}

		/// <summary>
		/// Expands every group that encloses the type's node, then centres on the node, selects it
		/// and zooms to 1.5. The move waits 1000 ms when a group was expanded and 200 ms otherwise,
		/// which leaves time for the expansion to finish first. If the type has no node on the
		/// canvas, the method does nothing.
		/// </summary>
		public void Navigate(ITypeElement typeElement)
		{
			var isAnyExpanded = false;
			var diagramNode = TypeDependenciesGraph.GetTypeElementNode(typeElement);
			if (diagramNode != null)
			{
				var parentsChain = new List<IDiagramGroupNode>();
				YFilesWrapper.ViewModelGraph.GetParentsChain(diagramNode, parentsChain);
				foreach (var parentNode in parentsChain)
				{
					YFilesWrapper.ExpandItem(parentNode);
					isAnyExpanded = true;
				}
			}

			INode node = YFilesWrapper.GraphControl.Graph.Nodes
				.Where(yNode =>
				{
					if (!(yNode.Tag is ITypeElementNode nodeTypeElementNode))
						return false;
					return DeclaredElementEqualityComparer.TypeElementComparer.Equals(nodeTypeElementNode.TypeElement,
						typeElement);
				}).FirstOrDefault();
			if (node == null)
				return;
			myLocks.QueueAt(DescriptorLifetime, "Navigate to node",
				TimeSpan.FromMilliseconds(isAnyExpanded ? 1000 : 200), () =>
				{
					YFilesWrapper.GraphControl.Center = node.Layout.GetCenter();
					YFilesWrapper.Select(new[] {diagramNode});
					YFilesWrapper.GraphControl.Zoom = 1.5;
				});
		}

		/// <summary>
		/// Syncs the canvas with the source graph. New elements are those in the source but not on
		/// the canvas. Removed elements are those missing from the source or whose edge kind is
		/// filtered out. Edges that a clone of the graph reports as transitive are also removed.
		/// The filtered clone then becomes the view model graph, the diff is applied to yFiles, and
		/// new groups get the collapse rule. An incremental layout runs unless doNotLayout is true.
		/// </summary>
		public void UpdateCanvas(int previousNodesCount = -1, bool doNotLayout = false)
		{
			var diff = new PsiElementsGraphDiff();
			var viewModelGraphElements = YFilesWrapper.ViewModelGraph.Elements().ToHashSet();
			foreach (var element in TypeDependenciesGraph.Elements())
			{
				if (element is ITypesRelationEdge typeRelationEdge && !myEntitiesFilter.Contains(typeRelationEdge.Type))
				{
					continue;
				}

				if (!viewModelGraphElements.Contains(element))
				{
					diff.NewElements.Add(element);
				}
			}

			foreach (var viewModelElement in viewModelGraphElements)
			{
				var isNotInTheSource = !TypeDependenciesGraph.Contains(viewModelElement);
				if (isNotInTheSource)
					diff.ElementsToRemove.Add(viewModelElement);
				if (viewModelElement is ITypesRelationEdge edge)
				{
					var isFilterApplied = !myEntitiesFilter.Contains(edge.Type);
					if (isFilterApplied)
					{
						diff.ElementsToRemove.Add(viewModelElement);
					}
				}
			}

			var tempGraph = TypeDependenciesGraph.Clone();
			var transitiveToHide = new List<IDiagramGraphEdge>();
			// Works on a clone so that marking transitive edges does not alter the source graph,
			// which later updates still diff against.
			tempGraph.ProcessTransitiveEdges(false, TypeDependenciesDiagramManager.ShouldProcessEdge,
					edge => transitiveToHide.Add(edge));
			foreach (var edge in transitiveToHide)
			{
				if (diff.NewElements.Contains(edge))
				{
					diff.NewElements.Remove(edge);
				}

				diff.ElementsToRemove.Add(edge);
			}
			diff.HandleInvalidPsiElements();

			tempGraph.FilterGraph(element =>
			{
				if (!(element is ITypesRelationEdge edge)) return true;

				if (element is IDeclaredElementNode declaredElementNode && !declaredElementNode.IsPsiValid())
				{
					return false;
				}

				return myEntitiesFilter.Contains(edge.Type);
			});

			YFilesWrapper.ViewModelGraph = tempGraph;
			YFilesWrapper.UpdateYFilesGraph(diff);

			// Runs only for groups that are new in this diff, so groups the user has already
			// expanded or collapsed keep their state.
			ExecCollapseRule(diff);

			if (!doNotLayout)
			{
				YFilesWrapper.QueueIncrementalLayout(diff, previousNodesCount);
			}
		}

		private void ExecCollapseRule(GraphDiff diff)
		{
			// Lower levels are handled first so parent groups are collapsed before their nested
			// groups are considered.
			foreach (var node in diff.NewElements.OfType<IDiagramGroupNode>().OrderBy(node => node.Level))
			{
				if (node is IDiagramGroupNode groupNode &&
				    myShouldInitiallyCollapseFunc(groupNode, TypeDependenciesGraph))
				{
					YFilesWrapper.CollapseItem(groupNode);
				}
			}
		}

		/// <summary>
		/// Removes one element from the source graph and keeps the displayed set in step with it.
		/// Groups are removed together with everything nested in them. The canvas is not redrawn
		/// here.
		/// </summary>
		public void RemoveElement(IDiagramGraphElement diagramGraphElement)
		{
			if (diagramGraphElement is ITypeElementNode typeElementNode && typeElementNode.TypeElement != null)
				myDisplayedElements.Remove(typeElementNode.TypeElement);
			if (diagramGraphElement is IDiagramGroupNode groupNode)
			{
				RemoveRecursive(groupNode);
			}

			TypeDependenciesGraph.RemoveElement(diagramGraphElement);
		}

		private void RemoveRecursive([NotNull] IDiagramGroupNode groupNode)
		{
			// Copied into a list first because removing elements from the graph changes the
			// group's nested collection while it is being enumerated.
			var nestedElements = groupNode.NestedElements.ToList();
			foreach (var nestedElement in nestedElements)
			{
				if (nestedElement is ITypeElementNode typeElementNode)
				{
					if (typeElementNode.TypeElement != null)
						myDisplayedElements.Remove(typeElementNode.TypeElement);
					TypeDependenciesGraph.RemoveElement(typeElementNode);
				}

				if (nestedElement is IDiagramGroupNode nestedGroupNode)
				{
					RemoveRecursive(nestedGroupNode);
				}
			}

			TypeDependenciesGraph.RemoveElement(groupNode);
		}

		/// <summary>
		/// Entry point for the command. It takes a read lock, queuing the work if needed, and
		/// passes the selected canvas nodes to AddAllReferenced.
		/// </summary>
		public void AddReferencedTypeElementsFromSelection()
		{
			Assertion.AssertNotNull(mySolution, "can't invoke this without solution");
			myLocks.ExecuteOrQueueReadLockEx(mySolution.GetLifetime(), "Add referenced types", () =>
			{
				var selectedItems = YFilesWrapper.Selection.OfType<INode>()
					.SelectNotNull(node => node.Tag as IDiagramGraphNode);
				AddAllReferenced(selectedItems);
			});
		}

		/// <summary>
		/// For every type node inside the selected nodes, at any depth, it adds the types that the
		/// dependency store lists as targets of that type. The additions go through a single
		/// undoable AddTypeElements, and duplicates collapse in the hash set. Callers must hold the
		/// reentrancy guard and read access.
		/// </summary>
		public void AddAllReferenced(IEnumerable<IDiagramGraphNode> selectedItems)
		{
			myLocks.ReentrancyGuard.AssertGuarded();
			myLocks.AssertReadAccessAllowed();

			JetHashSet<ITypeElement> typeElementsToShow = new JetHashSet<ITypeElement>();
			foreach (var item in selectedItems)
			{
				var typeElementNodes = YFilesWrapper.GetNestedItemsRecursive(item).OfType<ITypeElementNode>();
				foreach (var node in typeElementNodes)
				{
					if (node.TypeElement == null)
						continue;

					var relatedElements = TypeDependenciesGraph.Store.GetTargets(node.TypeElement);
					typeElementsToShow.AddRange(relatedElements);
				}
			}

			AddTypeElements(typeElementsToShow);
		}
		
		/// <summary>
		/// Regroups the source graph using the current grouping. UpdateCanvas must follow for the
		/// change to show.
		/// </summary>
		public void ApplyGrouping()
		{
			myGraphGroupingManager.GroupGraph(TypeDependenciesGraph, GroupingId);
		}

		/// <summary>
		/// Writes out the view model graph as it is now drawn, not the source graph, so filtered
		/// and transitive edges do not appear.
		/// </summary>
		public void Dump([NotNull] TextWriter writer)
		{
			writer.WriteLine("Dump View Model Graph:");
			YFilesWrapper.ViewModelGraph.Dump(writer);
		}
	}
}
