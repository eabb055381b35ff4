// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PushPullTool.IPullView): a view of the
// pull tool. A plain marker.
namespace JetBrains.ReSharper.Refactorings.PushPullTool
{
  public interface IPullView
  {
  }
}
