// Stand-in for the IDE's tree models (JetBrains.ReSharper.Feature.Services.Tree.IGroupProvider<T>): the group an item
// belongs to.
namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public interface IGroupProvider<T>
  {
    object GetGroup(T item);
  }
}
