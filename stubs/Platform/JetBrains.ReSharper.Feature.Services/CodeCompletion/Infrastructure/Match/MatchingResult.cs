// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match.MatchingResult): where an item's name
// matched the typed text.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match
{
  public class MatchingResult
  {
    public MatchingResult(int matchedStart, int matchedLength)
    {
      MatchedStart = matchedStart;
      MatchedLength = matchedLength;
    }

    public int MatchedStart { get; }
    public int MatchedLength { get; }

    public override string ToString() => MatchedStart + "+" + MatchedLength;
  }
}
