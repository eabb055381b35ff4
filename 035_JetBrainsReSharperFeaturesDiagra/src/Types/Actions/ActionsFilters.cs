/*
 * Adds a "Show on Diagram" command for tree-browser nodes and a set of checkable toggles for the
 * type-dependencies diagram. ShowOnDiagramAction reads the selected node's descriptor from the
 * data context, takes its type elements and diagramming options, and passes them to the solution's
 * TypesRelationsViewerInteractive. The toggles share TypeDependenciesFilterBase: each subclass
 * names one TypeElementDependencyType, and the base class shows, adds or removes that kind in the
 * diagram descriptor's EntitiesFilter and then redraws. Update and Execute each fetch the
 * descriptor from the context on their own, so the actions keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.CommonControls;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Descriptor;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation.Descriptors;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Presentation;
using JetBrains.ReSharper.Features.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Navigation;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Resources;
using JetBrains.ReSharper.Resources;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
  [ActionAttribute("ShowOnDiagram", "Show on Diagram", Id = 29561, Icon = typeof(Feature.Services.Resources.FeaturesEnvironmentThemedIcons.TypeLayoutAlt))]
  public class ShowOnDiagramAction : IExecutableAction
  {
    public bool Update(IDataContext context, [NotNull] ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Nodes whose descriptor cannot be shown on a diagram give false here, and so does a
      // descriptor that reports no type elements.
      var treeNodeDescriptor = context.GetData(TreeModelBrowser.TREE_MODEL_DESCRIPTOR) as ICanShowOnDiagramDescriptor;
      if (treeNodeDescriptor == null) return false;

      return treeNodeDescriptor.HasTypeElementsForDiagram();
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var treeNodeDescriptor = context.GetData(TreeModelBrowser.TREE_MODEL_DESCRIPTOR) as ICanShowOnDiagramDescriptor;
      if (treeNodeDescriptor == null) return;

      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      // Materialized once so the emptiness check and the viewer call work on the same elements
      // instead of enumerating the descriptor's sequence twice.
      List<ITypeElement> descriptorElements = treeNodeDescriptor.GetTypeElementsForDiagram().ToList();

      // Nothing is opened when the node yields no type elements, even if Update reported some
      // earlier.
      if (descriptorElements.IsEmpty()) return;
      
      var diagrammingOptions = treeNodeDescriptor.DiagrammingOptions;

      solution.GetComponent<TypesRelationsViewerInteractive>().ShowTypesDependencies(descriptorElements, diagrammingOptions);
    }
  }

  /// <summary>
  /// Shared logic for one checkable toggle per dependency kind: subclasses supply only Type, and
  /// the membership of that kind in the diagram's EntitiesFilter set is both the check mark and the
  /// state being toggled.
  /// </summary>
  public abstract class TypeDependenciesFilterBase : ICheckableAction
  {
    protected abstract TypeElementDependencyType Type { get; }

    public bool Update(IDataContext context, CheckedActionPresentation presentation)
    {
      // The item stays visible even without a type-dependencies diagram in the context; in that
      // case it is shown unchecked and Update returns false.
      presentation.Visible = true;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null)
      {
        presentation.Checked = false;
        return false;
      }

      // For example, ShowInheritanceAction appears checked exactly while Inheritance is in
      // EntitiesFilter.
      presentation.Checked = diagramDescriptor.EntitiesFilter.Contains(Type);

      return true;
    }
    public void Execute(IDataContext context)
    {
      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as TypeDependenciesDiagramDescriptor;
      if (diagramDescriptor == null) return;

      // Toggle: running Execute twice adds and then removes the kind, returning the filter to its
      // earlier contents.
      if (diagramDescriptor.EntitiesFilter.Contains(Type))
      {
        diagramDescriptor.EntitiesFilter.Remove(Type);
      }
      else
      {
        diagramDescriptor.EntitiesFilter.Add(Type);
      }

      // Called after either branch so the canvas reflects the changed filter; without it the set
      // changes but the drawn diagram does not.
      diagramDescriptor.UpdateCanvas();
    }
  }

  /// <summary>
  /// Each of the four subclasses below differs only in the dependency kind it returns.
  /// </summary>
  [ActionAttribute("ShowInheritance", "Show Inheritance Dependencies", Icon = typeof(CommonThemedIcons.CompositeElement), Id = 9419)]
  public class ShowInheritanceAction : TypeDependenciesFilterBase
  {
    protected override TypeElementDependencyType Type
    {
      get { return TypeElementDependencyType.Inheritance; }
    }
  }

  [ActionAttribute("ShowCtorInjections", "Show Constructor Injections", Icon = typeof(PsiSymbolsThemedIcons.Constructor), Id = 7984)]
  public class ShowCtorInjectionsAction : TypeDependenciesFilterBase
  {
    protected override TypeElementDependencyType Type
    {
      get { return TypeElementDependencyType.Injection; }
    }
  }

  [ActionAttribute("ShowReturnType", "Show Return Type Dependencies", Icon = typeof(FeaturesDiagrammingThemedIcons.Return), Id = 1228)]
  public class ShowReturnTypeAction : TypeDependenciesFilterBase
  {
    protected override TypeElementDependencyType Type
    {
      get { return TypeElementDependencyType.ReturnType; }
    }
  }

  [ActionAttribute("ShowAggregation", "Show Aggregation Dependencies", Icon = typeof(FeaturesDiagrammingThemedIcons.Aggregation), Id = 5525)]
  public class ShowAggregationAction : TypeDependenciesFilterBase
  {
    protected override TypeElementDependencyType Type
    {
      get { return TypeElementDependencyType.Aggregation; }
    }
  }
}
