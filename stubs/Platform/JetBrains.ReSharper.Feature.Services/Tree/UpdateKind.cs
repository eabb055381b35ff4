// Stand-in for the IDE's tree browsers (JetBrains.ReSharper.Feature.Services.Tree.UpdateKind): how much of a browser's
// tree is rebuilt.
namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public enum UpdateKind
  {
    All,
    SoftClear
  }
}
