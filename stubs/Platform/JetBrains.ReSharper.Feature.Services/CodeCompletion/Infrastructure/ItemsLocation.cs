// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.ItemsLocation): where a batch of items goes in
// an alphabetical lookup list.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public enum ItemsLocation
  {
    BeforeEverything,
    InRelevanceList,
    AfterEverything
  }
}
