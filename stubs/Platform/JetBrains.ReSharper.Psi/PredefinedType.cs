// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PredefinedType): the types the language names with keywords.
namespace JetBrains.ReSharper.Psi
{
  public class PredefinedType
  {
    public static readonly IType VoidType = new PsiType("System.Void");

    public IType Void => VoidType;
  }
}
