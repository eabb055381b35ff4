// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.CSharp.DeclaredElements.ILocalFunction).
namespace JetBrains.ReSharper.Psi.CSharp.DeclaredElements
{
  public interface ILocalFunction : IParametersOwner, ITypeParametersOwner
  {
  }
}
