// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IType, PsiType): a type as code names it. Plain: a type is its presentable name.
namespace JetBrains.ReSharper.Psi
{
  public sealed class PsiType : IType
  {
    private readonly string myName;

    public PsiType(string name)
    {
      myName = name;
    }

    public string GetPresentableName() => myName;

    public bool IsValid() => true;

    /// <summary>A type known only by its name has no parts a visitor could see.</summary>
    public void Accept(TypeVisitor visitor)
    {
    }

    public override string ToString() => myName;
  }
}
