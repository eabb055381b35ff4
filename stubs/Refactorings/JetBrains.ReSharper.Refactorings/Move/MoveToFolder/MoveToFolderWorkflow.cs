// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.MoveToFolderWorkflow):
// a move of types to another folder: the tree of folders, files and types it may move; its pages and the change of the
// code are the subclass's. Plain: the tree is given; the folders that exist are its roots and those created.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder
{
  public abstract class MoveToFolderWorkflow : RefactoringWorkflowBase
  {
    protected MoveToFolderWorkflow(ISolution solution, IUIApplication environment, IEnumerable<MoveToFolderHierarchyItem> roots)
      : base(solution, environment)
    {
      Roots = roots.ToList();
      Folders = new HashSet<string>(Roots.Select(root => root.Name));
    }

    public IList<MoveToFolderHierarchyItem> Roots { get; }

    public ISet<string> Folders { get; }

    public IPsiServices PsiServices => Solution.GetPsiServices();

    public override string Title => "Move to Folder";

    public IEnumerable<MoveToFolderHierarchyItem> AllHierarchyItems() => Roots.SelectMany(All);

    private static IEnumerable<MoveToFolderHierarchyItem> All(MoveToFolderHierarchyItem item) => new[] {item}.Concat(item.Children.SelectMany(All));
  }
}
