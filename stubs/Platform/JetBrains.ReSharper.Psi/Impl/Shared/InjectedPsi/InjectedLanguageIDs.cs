// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi.InjectedLanguageIDs): the names
// of the injected languages. Plain: a language's name is its id.
namespace JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi
{
  public static class InjectedLanguageIDs
  {
    public static string GetPresentableName(string languageId) => languageId ?? "";
  }
}
