// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiLanguageType): a language of the code model. Plain:
// named.
namespace JetBrains.ReSharper.Psi
{
  public class PsiLanguageType
  {
    public PsiLanguageType(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }
}
