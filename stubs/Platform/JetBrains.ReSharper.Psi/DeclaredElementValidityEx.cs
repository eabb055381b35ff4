// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi): whether a declared element is still in the code. Plain:
// the code model never drops an element.
namespace JetBrains.ReSharper.Psi
{
  public static class DeclaredElementValidityEx
  {
    public static bool IsValid(this IDeclaredElement element) => element != null;
  }
}
