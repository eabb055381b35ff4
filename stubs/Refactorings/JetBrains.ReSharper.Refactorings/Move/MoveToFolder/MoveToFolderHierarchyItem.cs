// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.MoveToFolderHierarchyItem): an item in the tree of a move to
// another folder (a folder, file or type), included or not. Plain: it keeps its children.
using System.Collections.Generic;
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder
{
  public class MoveToFolderHierarchyItem
  {
    public MoveToFolderHierarchyItem(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public IList<MoveToFolderHierarchyItem> Children { get; } = new List<MoveToFolderHierarchyItem>();
    public IProperty<bool> IncludedProperty { get; } = new Property<bool>("Included", true);

    public override string ToString() => Name;
  }
}
