// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.ParameterKind): how a parameter is passed.
namespace JetBrains.ReSharper.Psi
{
  public enum ParameterKind
  {
    VALUE,
    REFERENCE,
    OUTPUT,
    INPUT
  }
}
