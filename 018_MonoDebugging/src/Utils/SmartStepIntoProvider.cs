/*
 * Base for smart-step-into providers: subclasses build the element list, and
 * CustomizeSmartStepIntoElements optionally rewrites element texts and document offsets from
 * source expressions found in the current sequence point's range. Without a range provider, or
 * when no expressions are found, the elements keep their original values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Debugger.Common;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using Mono.Debugging.Client;

namespace Mono.Debugging.Utils
{
  public abstract class SmartStepIntoProvider : ISmartStepIntoProvider
  {
    protected SmartStepIntoProvider([NotNull] ILogger logger, IExpressionRangeProvider rangeProvider)
    {
      Logger = logger;
      RangeProvider = rangeProvider;
    }

    [NotNull]
    protected ILogger Logger { get; }

    protected IExpressionRangeProvider RangeProvider { get; }

    public abstract SmartStepIntoInfo GetSmartStepIntoInfo(long threadId);

    protected void CustomizeSmartStepIntoElements(List<SmartStepIntoElement> elements, Debugger.Common.ManagedSymbols.IManagedSequencePoint currentSequencePoint)
    {
      var rangeProvider = RangeProvider;
      if(rangeProvider == null)
        return;
      try
      {
        var path = currentSequencePoint.Document.Url.ResolveUserPathOrConvertUrl();
       
        var expressions = rangeProvider.GetExpressionListForRange(path.Path, currentSequencePoint.StartLine, currentSequencePoint.StartColumn, currentSequencePoint.EndLineOrStartLineIfInvalid(), currentSequencePoint.EndColumnOrMaxValue());
        if (expressions.IsNullOrEmpty())
          return;
        // Expressions and elements are matched in order: each search starts after the last matched
        // element, and an unmatched expression is skipped without moving the start. Example:
        // elements A,B,C and expressions B,X,C give B at 1, X skipped, C at 2, while A stays
        // unchanged.
        var elementIndex = 0;
        foreach (ExpressionCallSite expression in expressions)
        {
          var index = elementIndex;
          while (index < elements.Count && elements[index].Identifier != expression.MetadataName)
            index++;
          if(index >= elements.Count)
            continue;
          var element = elements[index];
          element.Presentation = expression.ExpressionText;
          element.DocumentStartOffset = expression.StartOffset;
          element.DocumentEndOffset = expression.EndOffset;
          elementIndex = index + 1;
        }
      }
      catch (Exception ex)
      {
        // Any failure is only logged; elements updated before it keep their new values.
        Logger.Warn(ex);
      }
    }
  }
}
