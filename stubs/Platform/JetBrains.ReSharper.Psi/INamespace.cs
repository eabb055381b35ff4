// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.INamespace): a namespace as a declared element.
namespace JetBrains.ReSharper.Psi
{
  public interface INamespace : IDeclaredElement
  {
  }
}
