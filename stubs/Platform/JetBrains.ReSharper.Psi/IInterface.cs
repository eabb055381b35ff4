// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IInterface).
namespace JetBrains.ReSharper.Psi
{
  public interface IInterface : ITypeElement
  {
  }
}
