/*
 * Lets the user pick a saved .argr snapshot, parses it as XML through the shell's
 * IGraphPersistence component and opens the resulting graph in ArchitectureGraphViewer. When a
 * solution is in context, the snapshot is first bound to that solution and opened together with
 * its user-visible projects. Otherwise the snapshot is opened on its own.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Compare With Saved...", Id = 2518)]
  public class OpenArchitectureGraphAction : IExecutableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      // Enabled only while a solution is open, although Execute also has a branch for the
      // no-solution case.
      return solution != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var graphPersistence = Shell.Instance.GetComponent<IGraphPersistence>();
      var fileDialog = new OpenFileDialog
        {
          Filter = "Architecture Graph Snapshots (*.argr)|*.argr",
          InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
        };

      // Cancelling the dialog ends the action with nothing loaded.
      if (fileDialog.ShowDialog() != DialogResult.OK)
        return;

      var file = FileSystemPath.TryParse(fileDialog.FileName);
      // If the chosen path names no existing file, nothing happens and no message is shown.
      if (file.ExistsFile)
      {
        IArchitecturePersistentGraph persistentGraph = null;
        // The file's text stream is loaded into an XmlDocument inside the callback and handed to
        // ReadGraphFromXml, which produces the graph used below.
        file.ReadTextStream(
          reader =>
            {
              var doc = new XmlDocument();
              doc.Load(reader);
              persistentGraph = graphPersistence.ReadGraphFromXml(doc);
            });

        var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);

        if (solution != null)
        {
          persistentGraph.BindToCurrentSolution(solution);
          // Only projects visible in the user's view of the solution are passed to the viewer.
          var projects = solution.GetAllProjects().Where(project => project.IsProjectFromUserView()).ToList();
          var graphViewer = Shell.Instance.GetComponent<ArchitectureGraphViewer>();
          graphViewer.OpenFromSolution(persistentGraph, solution, projects);
        }
        else if(persistentGraph != null)
        {
          var graphViewer = Shell.Instance.GetComponent<ArchitectureGraphViewer>();
          graphViewer.Open(persistentGraph);
        }
      }
    }
  }
}
