// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.CSharp.DeclaredElements.IAnonymousMethod): a lambda or anonymous method.
namespace JetBrains.ReSharper.Psi.CSharp.DeclaredElements
{
  public interface IAnonymousMethod : IParametersOwner
  {
  }
}
