/*
 * Menu action that shows an assembly dependency diagram for the assemblies in the current
 * selection. Update enables it only when a solution is present and at least one assembly can be
 * gathered. Execute gathers them again, builds the graph in a cancelable task and opens it in a
 * tool window. Both methods share GetAssemblies, so they see the same assembly set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Progress;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers;
using JetBrains.ProjectModel.Assemblies.Impl;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Inspections.ReferencesHierarchy;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Assemblies
{
  [Action("Show Assembly Dependency Diagram")]
  public class ShowAssemblyDependenciesGraphAction :
    IExecutableAction,
    IInsertLast<ReferencesHierarchyActionGroup>
  {
    #region IAction

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null)
        return false;

      // Gathers assemblies from the selection on each update, and zero makes Update return false.
      return GetAssemblies(context).Count > 0;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null)
        return;

      // Missing services, an empty selection or an absent resolve manager end Execute silently,
      // without building anything.
      var psiServices = solution.TryGetComponent<IPsiServices>();
      if (psiServices == null)
        return;

      HashSet<IAssembly> assemblies = GetAssemblies(context);
      if (assemblies.Count == 0)
        return;

      var resolveManager = solution.TryGetComponent<AssemblyToAssemblyReferencesResolveManager>();
      if (resolveManager == null)
        return;

      // The graph is built under a read lock that runs now or is queued. Inside it runs a
      // single-threaded cancelable task whose progress indicator is passed to the builder.
      psiServices.Locks.ExecuteOrQueueReadLockEx("ShowAssemblyDependenciesGraphAction.Execute", () =>
      {
        psiServices.GetComponent<UITaskExecutor>().SingleThreaded.ExecuteTask("Building Assembly Dependencies Graph",
          TaskCancelable.Yes,
          pi =>
          {
            AssemblyDependenciesGraph diagramGraph = AssemblyGraphBuilder.Build(assemblies, pi, resolveManager);
            string diagramName = "Assembly Dependencies Graph";
            // Only a single assembly names the diagram. Selecting assembly Foo gives "Assembly
            // Dependencies Graph for Foo", while two or more keep the plain title.
            if (assemblies.Count == 1)
            {
              IAssembly assembly = assemblies.First();
              diagramName += " for " + assembly.AssemblyName.Name;
            }
            // The diagram shown in the tool window is tied to the solution's lifetime.
            solution.GetComponent<IServicesGraphViewer>().ShowDiagramInToolwindow(diagramName, diagramGraph, solution.GetLifetime());
          }
        );
      });
    }

    private static HashSet<IAssembly> GetAssemblies(IDataContext context)
    {
      // A hash set, so an assembly reached both as a selected element and through a selected
      // reference is counted once.
      var result = new HashSet<IAssembly>();

      IProjectModelElement[] projectModelElements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements != null)
        foreach (IProjectModelElement projectModelElement in projectModelElements)
        {
          IAssembly assembly = TryGetAssemblyByModelElement(projectModelElement);
          if (assembly != null)
            result.Add(assembly);
        }

      IAssemblyToAssemblyReference[] asmRefs =
        context.GetData(ProjectModelDataConstants.ASSEMBLY_TO_ASSEMBLY_REFERENCES);
      if (asmRefs != null)
        foreach (IAssemblyToAssemblyReference asmRef in asmRefs)
        {
          // Assembly-to-assembly references that are invalid or do not resolve are skipped.
          if (asmRef.IsValid())
          {
            var assembly = asmRef.GetModuleToAssemblyResolveResult();
            if (assembly != null)
              result.Add(assembly);
          }
        }

      return result;
    }

    [CanBeNull]
    private static IAssembly TryGetAssemblyByModelElement(IProjectModelElement modelElement)
    {
      // Accepts an assembly itself or a project reference that resolves to an assembly. Any other
      // element yields null, because the cast gives null.
      if (modelElement is IAssembly)
        return (IAssembly) modelElement;

      var projectToModuleReference = modelElement as IProjectToModuleReference;
      return TryGetAssemblyByReference(projectToModuleReference);
    }

    [CanBeNull]
    private static IAssembly TryGetAssemblyByReference([CanBeNull] IProjectToModuleReference projectToModuleReference)
    {
      if (projectToModuleReference == null)
        return null;
      return projectToModuleReference.ResolveResult() as IAssembly;
    }

    #endregion
  }
}
