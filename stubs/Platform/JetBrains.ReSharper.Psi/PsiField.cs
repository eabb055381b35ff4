// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IField). Plain: a field (or enum member or constant) of
// the type given to it.
namespace JetBrains.ReSharper.Psi
{
  public class PsiField : PsiTypeMemberBase, IField
  {
    public PsiField(string shortName, bool isStatic) : base(shortName, new IAttributeInstance[0])
    {
      IsStatic = isStatic;
      IsField = true;
    }

    public PsiField(string shortName, IType type, bool isField = true) : base(shortName, new IAttributeInstance[0])
    {
      Type = type;
      IsField = isField;
    }

    public bool IsStatic { get; }

    /// <summary>False for enum members and constants.</summary>
    public bool IsField { get; }

    public IType Type { get; }
  }
}
