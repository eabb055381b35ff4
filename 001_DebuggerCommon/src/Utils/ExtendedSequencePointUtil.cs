/*
 * Exposes SequencePointMerger.Merge as an extension on lists of ExtendedSequencePoint, returning
 * the merged managed sequence points.
 */
using System.Collections.Generic;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.Utils
{
  public static class ExtendedSequencePointUtil
  {
    [NotNull]
    public static IReadOnlyList<IManagedSequencePoint> Merge([NotNull]this IReadOnlyList<ExtendedSequencePoint> list) => SequencePointMerger.Merge(list);
  }
}
