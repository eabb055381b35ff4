// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.KnownLanguage): the languages of the code model, as the
// language of a syntax tree.
namespace JetBrains.ReSharper.Psi
{
  public class KnownLanguage : PsiLanguageType
  {
    /// <summary>Any language the file has a tree of.</summary>
    public static readonly KnownLanguage ANY = new KnownLanguage("ANY");

    public KnownLanguage(string name) : base(name)
    {
    }
  }
}
