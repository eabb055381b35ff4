/*
 * Base for smart step-into providers. It can enrich the step-into candidates with source text and
 * offsets for the expressions on the current statement, taking them from an optional
 * IExpressionRangeProvider.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Client.ManagedSymbols;
using JetBrains.Util;

namespace Mono.Debugging.Utils
{
  public abstract class SmartStepIntoProvider : ISmartStepIntoProvider
  {
    public abstract SmartStepIntoInfo GetSmartStepIntoInfo(long threadId);

    [NotNull]
    protected ILogger Logger { get; }

    protected IExpressionRangeProvider RangeProvider { get; }

    protected SmartStepIntoProvider([NotNull] ILogger logger, IExpressionRangeProvider rangeProvider)
    {
      Logger = logger;
      RangeProvider = rangeProvider;
    }

    protected void CustomizeSmartStepIntoElements(List<SmartStepIntoElement> elements, IManagedSequencePoint currentSequencePoint)
    {
      var expressionRangeProvider = RangeProvider;
      if (expressionRangeProvider == null)
        return;
      try
      {
        var expressionListForRange = expressionRangeProvider.GetExpressionListForRange(currentSequencePoint.Document.URL, currentSequencePoint.StartLine, currentSequencePoint.StartColumn, ManagedSequencePointUtil.EndLineOrStartLineIfInvalid(currentSequencePoint), ManagedSequencePointUtil.EndColumnOrMaxValue(currentSequencePoint));
        if (expressionListForRange == null)
          return;
        // Call sites are matched to elements by identifier in a forward-only scan, and after a
        // match the search resumes past it. Example: elements A, B, A and sites A, A update index
        // 0 and then index 2. A site with no match leaves the position unchanged.
        int startFrom = 0;
        foreach (var expressionCallSite in expressionListForRange)
        {
          int index = startFrom;
          while (index < elements.Count && elements[index].Identifier != expressionCallSite.MetadataName)
            ++index;
          if (index < elements.Count)
          {
            SmartStepIntoElement element = elements[index];
            element.Presentation = expressionCallSite.ExpressionText;
            element.DocumentStartOffset = expressionCallSite.StartOffset;
            element.DocumentEndOffset = expressionCallSite.EndOffset;
            startFrom = index + 1;
          }
        }
      }
      catch (Exception ex)
      {
        // A failure is only logged, and elements already updated keep their new values.
        Logger.Warn(ex);
      }
    }
  }
}
