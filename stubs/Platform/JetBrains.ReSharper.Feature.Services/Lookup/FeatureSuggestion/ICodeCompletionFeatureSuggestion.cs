// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion.ICodeCompletionFeatureSuggestion): a hint about a
// completion feature shown in the lookup window.
namespace JetBrains.ReSharper.Feature.Services.Lookup.FeatureSuggestion
{
  public interface ICodeCompletionFeatureSuggestion
  {
    string Text { get; }
  }
}
