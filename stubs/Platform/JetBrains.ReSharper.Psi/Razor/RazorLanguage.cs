// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Razor.RazorLanguage): Razor, and its dialects by code-
// behind language (derived classes).
namespace JetBrains.ReSharper.Psi.Razor
{
  public class RazorLanguage : KnownLanguage
  {
    public RazorLanguage(string name) : base(name)
    {
    }
  }
}
