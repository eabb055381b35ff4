/*
 * Defines commands for the type-dependencies diagram and for project references.
 * LockAutoLayotingAction and AllowDragNDropRefactoringAction flip boolean flags on the
 * TypeDependenciesDiagramDescriptor found in the data context. ShowOnlyThisTypeElementAction,
 * AddAllReferencedTypesAction and RefreshAction hand off to descriptor methods that narrow, extend
 * or rebuild the diagram. ShowExternalUsagesOnDiagramAction starts from selected project
 * references, resolves them to modules and asks TypesRelationsViewerInteractive to draw the
 * current project's dependencies on them. The InsertInto classes have empty constructors whose
 * single action parameter, together with the ActionGroup attribute and IInsertLast interface, is
 * the only place that action is tied to an existing menu or action bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Controls.BulbMenu;
using JetBrains.Application.UI.Controls.BulbMenu.Items;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Application.UI.Icons.ComponentPlacement;
using JetBrains.Application.UI.TreeModels;
using JetBrains.CommonControls;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.DocumentManagers;
using JetBrains.DocumentManagers.impl;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Descriptor;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ProjectModel.Properties;
using JetBrains.ReSharper.Feature.Services.Bulbs;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Menu;
using JetBrains.ReSharper.Feature.Services.Navigation.Descriptors;
using JetBrains.ReSharper.Feature.Services.QuickFixes;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.InferenceEngine;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Elements.BaseEntities.Drawing;
using JetBrains.ReSharper.Features.Diagramming.Presentation;
using JetBrains.ReSharper.Features.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Elements.Entities;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Inspections.Actions;
using JetBrains.ReSharper.Features.Navigation;
using JetBrains.ReSharper.Features.Navigation.resources;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.DataContext;
using JetBrains.ReSharper.Psi.Resources;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.ReSharper.Resources;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.Util;
using yWorks.yFiles.UI.Model;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
  /// <summary>
  /// Checkable toggle for the descriptor's LayoutingLocked flag; with no type-dependencies diagram
  /// in the context it shows unchecked and Update returns false.
  /// </summary>
  public class LockAutoLayotingAction : ICheckableAction
  {
    public bool Update(IDataContext context, CheckedActionPresentation presentation)
    {
      presentation.Visible = true;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null)
      {
        presentation.Checked = false;
        return false;
      }

      presentation.Checked = diagramDescriptor.LayoutingLocked;

      return true;
    }

    public void Execute(IDataContext context)
    {
      TypeDependenciesDiagramDescriptor diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;
      
      // Execute only inverts the flag; the check mark follows because Update reads the same
      // property.
      diagramDescriptor.LayoutingLocked = !diagramDescriptor.LayoutingLocked;
    }
  }

  [ActionAttribute("AllowDragNDropRefactoring", "Allow 'Move to Folder' on drag-n-drop", Id = 1632, Icon = typeof(Feature.Services.Resources.FeaturesEnvironmentThemedIcons.MoveLiveTemplate))]
  [ZoneMarker(typeof (IUIInteractiveZone))]
  public class AllowDragNDropRefactoringAction : ICheckableAction
  {
    public bool Update(IDataContext context, CheckedActionPresentation presentation)
    {
      presentation.Visible = true;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null)
      {
        presentation.Checked = false;
        return false;
      }

      // The drag-and-drop option is offered only for diagrams grouped by ProjectStructure; for any
      // other grouping Update returns false after making the item visible, without setting
      // Checked.
      if (diagramDescriptor.GroupingId != ArchitectureGroupings.ProjectStructure) return false;
      
      presentation.Checked = diagramDescriptor.DragNDropAllowed;

      return true;
    }

    public void Execute(IDataContext context)
    {
      TypeDependenciesDiagramDescriptor diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;

      // Flips DragNDropAllowed the same way LockAutoLayotingAction flips LayoutingLocked.
      diagramDescriptor.DragNDropAllowed = !diagramDescriptor.DragNDropAllowed;
    }
  }

  [Action("Show Usages On Diagram", Id = 5548, Icon = typeof(FeaturesDiagrammingThemedIcons.TypeLayout))]
  public class ShowExternalUsagesOnDiagramAction : IExecutableAction, IInsertFirst<ActionsOnProjectReferencesActionGroup>
  {
    public bool Update(IDataContext context, [NotNull] ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return IsAvailable(context);
    }

    /// <summary>
    /// Scans the selected project-model elements in order and lets the first module reference that
    /// resolves decide. A resolved project gives true only for a regular, non-WinJS project, and
    /// any other resolved module gives true. Non-references and unresolved references are skipped.
    /// For example, the selection [unresolved reference, reference to a regular project] skips the
    /// first and returns true on the second, and later references are never examined.
    /// </summary>
    private bool IsAvailable(IDataContext context)
    {
      IProjectModelElement[] elements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (elements == null) return false;

      foreach (IProjectModelElement element in elements)
      {
        IProjectToModuleReference toModuleReference = element as IProjectToModuleReference;
        if (toModuleReference != null)
        {
          IModule module = toModuleReference.ResolveResult();
          IProject resolvedProject = module as IProject;
          if (resolvedProject != null)
          {
            if (resolvedProject.IsWinJSProjectKind()) return false;
            return resolvedProject.ProjectProperties.ProjectKind == ProjectKind.REGULAR_PROJECT;
          }

          if (module != null) return true;
        }
      }

      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      IProjectModelElement[] elements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (elements == null) return;

      // Every selected reference that resolves contributes its module, whatever its kind;
      // unresolved references and non-reference elements are dropped, so the list can be empty.
      var usedModules = new List<IModule>();

      foreach (IProjectModelElement element in elements)
      {
        IProjectToModuleReference toModuleReference = element as IProjectToModuleReference;
        if (toModuleReference != null)
        {
          IModule module = toModuleReference.ResolveResult();
          if (module != null)
          {
            usedModules.Add(module);
          }
        }
      }
      
      IProject project = context.GetData(ProjectModelDataConstants.PROJECT);
      // The diagram is drawn from the single project in the context, so that project must be
      // present; the assertion fails when it is absent.
      Assertion.AssertNotNull(project, "project != null");
      
      ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      TypesRelationsViewerInteractive viewer = solution.GetComponent<TypesRelationsViewerInteractive>();

      // The project is wrapped in a one-element array because the viewer takes a collection of
      // source projects.
      viewer.ShowDependenciesToExternalModules(new[] {project}, usedModules);
    }
  }

  [ActionAttribute("ShowOnlyThisTypeElementNode", "Show Only Selected Items", Id = 239002)]
  public class ShowOnlyThisTypeElementAction : IExecutableAction
  {
    /// <summary>
    /// Available only with a solution, a type-dependencies diagram, and at least one selected
    /// declared element or project-model element in the context.
    /// </summary>
    public bool Update(IDataContext context, [NotNull] ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      TypeDependenciesDiagramDescriptor diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return false;

      var declaredElements = context.GetData(PsiDataConstants.DECLARED_ELEMENTS);
      if (declaredElements != null && declaredElements.Any()) return true;

      var projectModelElements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements != null && projectModelElements.Any()) return true;

      return false;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      TypeDependenciesDiagramDescriptor diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;

      // Execute ignores the context's element lists that Update checked and works from the
      // diagram's own selection: it takes the leaf elements under it, keeps only type-element
      // nodes and below drops nodes whose TypeElement is null.
      IEnumerable<ITypeElementNode> typeElementNodes = diagramDescriptor.GetAllLeafElementsUnderSelection().OfType<ITypeElementNode>();

      // The list is materialized before being passed, so the descriptor receives a fixed set
      // rather than a lazy query over its own selection.
      diagramDescriptor.ShowOnlyTheseTypeElements(typeElementNodes.SelectNotNull(node => node.TypeElement).ToList());
    }
  }

  [ZoneMarker(typeof(IUIInteractiveZone))]
  [Action("Add All Referenced Types", Id = 239001)]
  public class AddAllReferencedTypesAction : IExecutableAction
  {
    public bool Update(IDataContext context, [NotNull] ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return false;

      // Offered when the selection includes a project folder, or otherwise when any selected
      // diagram node is tagged with an ITypeElementNode.
      IProjectModelElement[] projectModelElements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements != null)
      {
        List<IProjectFolder> folders = projectModelElements.OfType<IProjectFolder>().ToList();
        if (folders.Any()) return true;
      }

      // Falls back to the yFiles selection on the canvas, whose nodes carry the diagram element in
      // Tag.
      IEnumerable<INode> selectedNodes = diagramDescriptor.YFilesWrapper.Selection.SelectedNodes;

      return selectedNodes.Any(node => node.Tag is ITypeElementNode);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;

      // Which types are added is decided inside the descriptor from its current selection; nothing
      // from the data context is passed along.
      diagramDescriptor.AddReferencedTypeElementsFromSelection();
    }
  }

  [ActionGroup("InsertInto.OccurrenceBrowserDescriptor.ActionBar", ActionGroupInsertStyles.Separated)]
  public class InsertIntoOccurrenceBrowserDiagramsView: IAction, IInsertLast<OccurrenceBrowserStandardActionGroup>
  {
    /// <summary>
    /// The empty constructor's ShowOnDiagramAction parameter ties that action into the occurrence
    /// browser's action bar as a separated group placed last.
    /// </summary>
    public InsertIntoOccurrenceBrowserDiagramsView(ShowOnDiagramAction navFromHereAction)
    {      
    }
  }

  [ActionGroup("InsertInto.TypeHierarchy.ActionBar", ActionGroupInsertStyles.Adjoined)]
  public class InsertIntoTypeHierarchyDiagramsView: IAction, IInsertLast<TypeHierarchyActionBarActionGroup>
  {
    /// <summary>
    /// Ties ShowOnDiagramAction into the type hierarchy action bar, adjoined and placed last.
    /// </summary>
    public InsertIntoTypeHierarchyDiagramsView(ShowOnDiagramAction navFromHereAction)
    {
    }
  }

  [ActionGroup("InsertInto.TypeDependencies.InspectMenuActionGroup", ActionGroupInsertStyles.Adjoined)]
  public class InsertIntoInspectMenuActionGroup : IAction, IInsertLast<InspectMenuActionGroup>
  {
    /// <summary>
    /// Ties ShowTypeDependenciesGraphAction into the Inspect menu group; the parameter name is
    /// unrelated to the type it receives.
    /// </summary>
    public InsertIntoInspectMenuActionGroup(ShowTypeDependenciesGraphAction browseTypeHierarchyAction)
    {      
    }
  }

  [ActionGroup("InsertInto.TypeDependencies.InspectMenuActionGroupEmbedded", ActionGroupInsertStyles.Adjoined)]
  public class InsertIntoIntoInspectContextMenuEmbedded : IAction, IInsertLast<IntoInspectContextMenu>
  {
    /// <summary>
    /// Ties ShowTypeDependenciesGraphAction into the embedded Inspect context menu, adjoined and
    /// placed last.
    /// </summary>
    public InsertIntoIntoInspectContextMenuEmbedded(ShowTypeDependenciesGraphAction browseTypeHierarchyAction)
    {
    }
  }

  [ZoneMarker(typeof(IUIInteractiveZone))]
  [Action("Refresh Type Dependencies", Id = 7379, Icon = typeof(CommonThemedIcons.Refresh))]
  public class RefreshAction : IExecutableAction
  {
    /// <summary>
    /// Update needs only a type-dependencies diagram, while Execute also needs a solution, so the
    /// command can be enabled yet do nothing when no solution is in the context.
    /// </summary>
    public bool Update(IDataContext context, [NotNull] ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return false;

      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;

      // The descriptor rebuilds the whole diagram; the filter and layout flags toggled by the
      // other actions live on the same descriptor.
      diagramDescriptor.FullRefresh();
    }
  }
}
