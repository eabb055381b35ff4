// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiLanguageType, KnownLanguage): the language of a syntax tree.
namespace JetBrains.ReSharper.Psi
{
  public class PsiLanguageType
  {
    public PsiLanguageType(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }
}
