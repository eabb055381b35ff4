using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  /// <summary>
  /// Which test elements have coverage data of their own.
  /// </summary>
  public interface ISolutionCoverageAnalyzableElementsProvider
  {
    bool IsAnalyzableElement(IUnitTestElement element);

    IReadOnlyCollection<UnitTestPersistentElementId> GetAnalyzableElementIds(IEnumerable<IUnitTestElement> elements);
  }
}
