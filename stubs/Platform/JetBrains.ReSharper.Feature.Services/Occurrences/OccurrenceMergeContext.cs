// Stand-in for the IDE's occurrences (JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceMergeContext): what
// decides that two occurrences are shown as one: the occurrence they merge into. Plain: occurrences merge when their
// contexts' occurrences are equal.
namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  public class OccurrenceMergeContext
  {
    public static readonly OccurrenceMergeContext Empty = new OccurrenceMergeContext(null);

    public OccurrenceMergeContext(IOccurrence occurrence)
    {
      Occurrence = occurrence;
    }

    public IOccurrence Occurrence { get; }
  }

  public static class OccurrenceMergeContextEx
  {
    public static OccurrenceMergeContext GetMergeContext(this IOccurrence occurrence) => new OccurrenceMergeContext(occurrence);
  }
}
