// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences.OccurrencePresentationOptions):
// how an occurrence is shown. Plain: defaults.
namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public class OccurrencePresentationOptions
  {
  }
}
