/*
 * Produces the plain tooltip for highlighters that carry a SequencePointInfo. It looks up the
 * issues the aggregator has recorded for that sequence point, sums their total amounts and counts
 * them. Rich and error-stripe tooltips are switched off.
 */
using System;
using System.Linq;
using DORSANEX.Plugin.Implementation.Util;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.PsiComponents;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.Common.Util;
using JetBrains.ProjectModel;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.UI.RichText;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public class HighlightingTooltipProvider : IHighlighterTooltipProvider
  {
    private readonly SequencePointAggregator myAggregator;

    public HighlightingTooltipProvider(SequencePointAggregator aggregator)
    {
      myAggregator = aggregator;
    }

    private class SequencePointStats
    {
      /// <summary>
      /// A long, because totals from many issues are added together.
      /// </summary>
      public long SumAmount;
      public int  IssuesCount;
    }

    public bool ShouldShowTooltip(IHighlighter highlighter)
    {
      return true;
    }

    public string GetTooltip(IHighlighter highlighter)
    {
      // A direct cast, so any other UserData type throws InvalidCastException.
      var sequencePointInfo = (SequencePointInfo) highlighter.UserData;
      var stats             = CalculateStats(sequencePointInfo);
      // Two issues give "<size> allocated on 2 call paths"; a single issue gives "this call path".
      return SizeConverter.ConvertToMB(stats.SumAmount) + " allocated on " +
             (stats.IssuesCount == 1 ? "this call path" : $"{stats.IssuesCount} call paths");
    }

    private SequencePointStats CalculateStats(SequencePointInfo spInfo)
    {
      // Each issue recorded for the sequence point counts as one call path, and all their
      // TotalAmount values are summed.
      var issues = myAggregator
        .SequencePointToIssues
        .GetValueSafe(spInfo.SequencePoint);
      return new SequencePointStats
      {
        SumAmount   = issues.Sum(i => i.Occurrence.TotalAmount),
        IssuesCount = issues.Count,
      };
    }

    public bool ShouldShowRichTooltip(IHighlighter highlighter)
    {
      return false;
    }

    public RichTextBlock GetRichTooltip(IHighlighter highlighter)
    {
      return new RichTextBlock();
    }

    public bool RichTooltipShouldBeAutoContrasted => false;

    public bool ShouldShowTooltipForErrorStripe(IHighlighter highlighter)
    {
      return false;
    }

    public string GetTooltipForErrorStripe(IHighlighter highlighter)
    {
      return null;
    }
  }
}
