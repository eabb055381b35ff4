// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.PsiLanguageType, KnownLanguage): the language of a syntax tree.
namespace JetBrains.ReSharper.Psi
{
  public static class KnownLanguage
  {
    /// <summary>Any language the file has a tree of.</summary>
    public static readonly PsiLanguageType ANY = new PsiLanguageType("ANY");
  }
}
