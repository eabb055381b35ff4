// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.UnknownLanguage): no known language.
namespace JetBrains.ReSharper.Psi
{
  public class UnknownLanguage : KnownLanguage
  {
    public static readonly UnknownLanguage Instance = new UnknownLanguage();

    private UnknownLanguage() : base("UNKNOWN")
    {
    }
  }
}
