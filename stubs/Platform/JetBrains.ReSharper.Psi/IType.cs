// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IType, PsiType): a type as code names it. Plain: a type is its presentable name.
namespace JetBrains.ReSharper.Psi
{
  public interface IType
  {
    string GetPresentableName();
  }
}
