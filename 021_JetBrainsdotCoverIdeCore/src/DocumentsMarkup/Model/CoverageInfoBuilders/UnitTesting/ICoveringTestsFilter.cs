/*
 * Decides whether a unit test element matches the filter, and exposes signals that carry batches
 * of matching tests as they are added or removed.
 */
namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.CoverageInfoBuilders.UnitTesting
{
  using System.Collections.Generic;
  using DataFlow;
  using ReSharper.UnitTestFramework;

  internal interface ICoveringTestsFilter
  {
    bool TestMatches(IUnitTestElement test);

    ISignal<IEnumerable<IUnitTestElement>> MatchingTestsAdded { get; }

    ISignal<IEnumerable<IUnitTestElement>> MatchingTestsRemoved { get; }
  }
}
