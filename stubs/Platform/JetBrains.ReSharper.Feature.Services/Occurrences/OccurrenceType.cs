// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceType): what kind of
// place an occurrence is.
namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public enum OccurrenceType
  {
    Occurrence,
    TextualOccurrence
  }
}
