// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IField). Plain.
namespace JetBrains.ReSharper.Psi
{
  public class PsiField : PsiTypeMemberBase, IField
  {
    public PsiField(string shortName, bool isStatic) : base(shortName, new IAttributeInstance[0])
    {
      IsStatic = isStatic;
    }

    public bool IsStatic { get; }
  }
}
