// Stand-in for the IDE's usage search (JetBrains.ReSharper.Psi.Search: IFinder, search domains, library flags): finds
// the references to declared elements in the code model. Plain: the finder walks the files it is given.
namespace JetBrains.ReSharper.Psi.Search
{
  public interface IFinder
  {
  }

  public class Finder : IFinder
  {
  }
}
