/*
 * Saves the architecture diagram in context to a user-chosen .argr file, leaving serialization to
 * the descriptor's SaveCurrentGraph. Update enables it only for an ArchitectureGraphDescriptor
 * whose IsBinded is true. Execute additionally requires a solution in context.
 */
using System;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Save Architecture Graph...", Id = 2524, Icon = typeof (DiagrammingThemedIcons.SaveGraph))]
  public class SaveArchitectureGraphAction : IExecutableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var architectureDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;

      // Both conditions must hold; a diagram descriptor of any other type disables the item.
      return architectureDescriptor != null && architectureDescriptor.IsBinded;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      var dialog = new SaveFileDialog();

      dialog.OverwritePrompt = true;
      // Proposes "mySession.argr" in the user's Personal folder. DefaultExt appends the extension
      // when the user types a bare name, and OverwritePrompt asks before an existing file is
      // replaced.
      dialog.FileName = "mySession";
      dialog.DefaultExt = "argr";
      dialog.Filter = "Architecture Graph (*.argr)|*.argr";
      dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      if(dialog.ShowDialog() != DialogResult.OK)
        return;

      var file = FileSystemPath.TryParse(dialog.FileName);
      // An empty parsed path aborts the save without writing anything.
      if (file.IsEmpty)
        return;

      architectureGraph.SaveCurrentGraph(file);
    }
  }
}
