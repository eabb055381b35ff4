/*
 * Walks a project tree looking for an item whose name matches the given name (ignoring case, with
 * invariant culture) and whose parent folder equals the given folder.
 */
using System;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  internal class FindSpecificNameProjectsVisitor : RecursiveProjectVisitor
  {
    public FindSpecificNameProjectsVisitor(string name, IProjectFolder folderToSearch)
    {
      myName = name;
      myFolderToSearch = folderToSearch;
    }

    public override void VisitProjectItem(IProjectItem projectItem)
    {
      base.VisitProjectItem(projectItem);

      // Both conditions must hold: an item with the right name in some other folder is ignored.
      // Result stays null if nothing matches, and if several items match it keeps the last one
      // visited.
      if (projectItem.Name.Equals(myName,StringComparison.InvariantCultureIgnoreCase) && Equals(myFolderToSearch, projectItem.ParentFolder))
      {
        myResult = projectItem;
      }
    }

    public IProjectItem Result
    {
      get {
        return myResult;
      }
    }

    private readonly string myName;
    private readonly IProjectFolder myFolderToSearch;
    private IProjectItem myResult;
  }
}
