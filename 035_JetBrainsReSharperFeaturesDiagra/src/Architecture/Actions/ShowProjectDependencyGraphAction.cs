/*
 * Opens a project dependency diagram for the projects chosen in the solution view. Update needs a
 * non-empty selection. Execute asserts that a solution and a selection exist, collects the
 * projects from the selection and has the solution's IArchitectureGraphManager build a persistent
 * graph. It then settles which projects to show and opens them through ArchitectureGraphViewer. An
 * empty project set falls back to every user-view project. A single project brings its referenced
 * projects along.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Feature.Services.Actions;
using JetBrains.ReSharper.Feature.Services.Menu;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show Project Dependency Diagram", Id = 2517)]
  public class ShowProjectDependencyGraphAction : IExecutableAction, IInsertFirst<IntoSolutionItemGroup_Hierarchies_Project>
  {
    public bool Update([NotNull] IDataContext context, [NotNull] ActionPresentation presentation, [NotNull] DelegateUpdate nextUpdate)
    {
      var projects = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      // Count() walks the whole enumeration just to test for emptiness; any selected element, not
      // only a project, enables the action.
      return projects != null && projects.Count() != 0;
    }

    /// <summary>
    /// Lists the given elements, one per line, in an info message box. A project yields, for
    /// example, "App from Model View: True"; a solution element gives its name; any other element
    /// gives its runtime type name.
    /// </summary>
    public void ShowSelectedElements([NotNull] IProjectModelElement[] elements)
    {
      Assertion.AssertNotNull(elements, "Selected elements array equals null!!");
      var info = "";
      foreach (var el in elements)
      {
        var project = el as ProjectImpl;
        if (project != null)
        {
          info = info + project.Name + " from Model View: " + project.IsProjectFromUserView() + "\n";
        }
        else if (el is SolutionElement)
        {
          info = info + ((SolutionElement) el).Name + "\n";
        }
        else
        {
          info = info + el.GetType() + "\n";
        }
      }
      MessageBox.ShowInfo(info, "");
    }

    public void Execute([NotNull] IDataContext context, [NotNull] DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      // Unlike Update, this method asserts rather than returning quietly when the solution or the
      // selection is missing.
      Assertion.AssertNotNull(solution, "solution is null");
      var manager = solution.GetComponent<IArchitectureGraphManager>();
      var elements = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      Assertion.AssertNotNull(elements, "Update for VisualizeArchitectureAction");
      var projects = ProjectModelGraphUtils.CollectProjects(elements.ToList());
      // The graph is built before the project list is settled; if building fails and returns null,
      // nothing opens.
      IArchitecturePersistentGraph aGraph = manager.BuildFromSolution(solution);
      if (aGraph == null)
        return;
      if (projects.IsEmpty())
      {
        // A selection holding no projects, such as only the solution node, falls back to every
        // project from the user view.
        projects = solution.GetAllProjects().Where(project => project.IsProjectFromUserView()).ToList();
      }
      if (projects.Count == 1)
      {
        var singleProject = projects.SingleOrDefault();
        // With exactly one project, its project-to-project references are resolved and unresolved
        // ones are dropped; selecting A, which references B and C, shows A, B and C.
        var referencedProjects = singleProject.GetAllModuleReferences().OfType<IProjectToProjectReference>().SelectNotNull(
          reference => reference.ResolveResult());
        projects.AddRange(referencedProjects);
      }

      // The viewer is taken from the shell, not from the solution, while the graph and the
      // solution are passed in explicitly.
      Shell.Instance.GetComponent<ArchitectureGraphViewer>().OpenFromSolution(aGraph, solution, projects.ToList());
    }
  }
}
