// Stand-in for the maker's collections library (JetBrains.Collections.Viewable.AddRemove): whether a collection
// event adds or removes an item.
namespace JetBrains.Collections.Viewable
{
  public enum AddRemove
  {
    Add,
    Remove
  }
}
