// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.IdentifierMatchingStyle): whether items match
// the typed text at their start only or anywhere.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public enum IdentifierMatchingStyle
  {
    Prefix,
    Substring
  }
}
