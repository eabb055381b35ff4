// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IType): a type as code names it.
namespace JetBrains.ReSharper.Psi
{
  public interface IType
  {
    string GetPresentableName();
    bool IsValid();
    void Accept(TypeVisitor visitor);
  }
}
