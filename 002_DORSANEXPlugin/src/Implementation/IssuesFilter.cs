/*
 * Passes a sequence point id on to subscribers of the Applied signal, which lives for the given
 * lifetime. HighlightingService calls Apply from each highlighter's find-related-issues action.
 */
using DORSANEX.Plugin.Implementation.Tree;
using DORSANEX.Plugin.Model.Id;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation
{
  public class IssuesFilter
  {
    public IssuesFilter(Lifetime lifetime)
    {
      Applied = new Signal<SequencePointId>(lifetime, "DORSANEX Issues Filter");
    }

    public Signal<SequencePointId> Applied { get; }

    public void Apply(SequencePointId sequencePointId)
    {
      Applied.Fire(sequencePointId);
    }
  }
}
