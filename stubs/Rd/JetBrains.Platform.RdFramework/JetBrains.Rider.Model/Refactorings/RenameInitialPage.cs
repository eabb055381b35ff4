// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RenameInitialPage): a rename's
// first page: the new name and the rename's options. Plain: it keeps what it is given; its properties and signals work
// once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RenameInitialPage : RdRefactoringPage
  {
    public RenameInitialPage(string title, string description, string newName, DynamicSearchType findDynamicAndStructuralUsagesAvailable, bool renameFileAvailable, List<string> availableScopes) : base(title, description)
    {
      NewName = Property("newName", newName);
      SearchText = Property("searchText", default(bool));
      FindDynamicAndStructuralUsagesAvailable = findDynamicAndStructuralUsagesAvailable;
      FindDynamicUsages = Property("findDynamicUsages", default(bool));
      FindStructuralUsages = Property("findStructuralUsages", default(bool));
      RenameFileAvailable = renameFileAvailable;
      RenameFile = Property("renameFile", default(bool));
      AvailableScopes = availableScopes;
      SearchScope = Property("searchScope", default(int));
    }

    public RdProperty<string> NewName { get; }
    public RdProperty<bool> SearchText { get; }
    public DynamicSearchType FindDynamicAndStructuralUsagesAvailable { get; }
    public RdProperty<bool> FindDynamicUsages { get; }
    public RdProperty<bool> FindStructuralUsages { get; }
    public bool RenameFileAvailable { get; }
    public RdProperty<bool> RenameFile { get; }
    public List<string> AvailableScopes { get; }
    public RdProperty<int> SearchScope { get; }
  }
}
