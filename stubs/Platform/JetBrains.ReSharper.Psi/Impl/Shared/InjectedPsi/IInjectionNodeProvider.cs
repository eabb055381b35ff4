// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi.IInjectionNodeProvider): injects
// a language into strings of another (such as regular expressions into C# strings).
namespace JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi
{
  public interface IInjectionNodeProvider
  {
    string Guid { get; }
    string Summary { get; }
    string Description { get; }
    string ProvidedLanguageID { get; }
  }
}
