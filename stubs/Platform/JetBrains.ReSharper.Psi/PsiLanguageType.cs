// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiLanguageType, KnownLanguage): the language of a syntax
// tree, named; a language counts as another when it is of that language's class (a dialect derives from its language).
namespace JetBrains.ReSharper.Psi
{
  public class PsiLanguageType
  {
    public PsiLanguageType(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public bool Is<TLanguage>() where TLanguage : PsiLanguageType => this is TLanguage;

    /// <summary>Whether this language is the other or a dialect of it.</summary>
    public bool IsLanguage(PsiLanguageType other) => other != null && other.GetType().IsInstanceOfType(this);

    public override string ToString() => Name;
  }
}
