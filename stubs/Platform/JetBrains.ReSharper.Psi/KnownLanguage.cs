// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.KnownLanguage): the languages every product knows: any
// language.
namespace JetBrains.ReSharper.Psi
{
  public class KnownLanguage : PsiLanguageType
  {
    public static readonly KnownLanguage ANY = new KnownLanguage("ANY");

    protected KnownLanguage(string name) : base(name)
    {
    }
  }
}
