/*
 * Decides which unit test elements count as analyzable for solution coverage, and maps elements to
 * the persistent ids that coverage is recorded under. Both public methods resolve each element's
 * run strategy against the "Cover" host provider and take one of three branches: .NET Core tests
 * are judged by the test case map, MSTest tests by kind and dynamism, and all other tests by kind
 * and having no children.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.ReSharper.UnitTesting.MSTest.Provider.Execution;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.Application.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageAnalyzableElementsProvider : ISolutionCoverageAnalyzableElementsProvider
  {
    private readonly IShellLocks myShellLocks;
    private readonly IDotNetVsTestCaseMap myTestCaseMap;
    /// <summary>
    /// Fetched once at construction; the run strategy depends on which host provider is asked, so
    /// both methods must ask this same provider.
    /// </summary>
    private readonly IHostProvider myCoverageHostProvider;

    public SolutionCoverageAnalyzableElementsProvider(
      IShellLocks shellLocks,
      IDotNetVsTestCaseMap testCaseMap,
      UnitTestHost unitTestHost)
    {
      myShellLocks = shellLocks;
      myTestCaseMap = testCaseMap;
      myCoverageHostProvider = unitTestHost.GetProvider("Cover");
    }

    /// <summary>
    /// A .NET Core element is analyzable only if the test case map has an entry for it. An MSTest
    /// element must be a test and not dynamic. Any other element must be a test with no children,
    /// that is, a leaf test.
    /// </summary>
    public bool IsAnalyzableElement(IUnitTestElement element)
    {
      using (myShellLocks.UsingReadLock())
      using (UT.ReadLock())
      {
        switch (element.GetRunStrategy(myCoverageHostProvider))
        {
          case IDotNetCoreTestRunStrategy _: // .NET Core test
            return myTestCaseMap.TestCase(element) != null;
          case MsTestRunStrategyBase _: // MSTest
            return element.IsOfKind(UnitTestElementKind.Test) && !element.IsDynamic();
          default:
            return element.IsOfKind(UnitTestElementKind.Test) && element.Children.IsEmpty();
        }
      }
    }

    public IReadOnlyCollection<UnitTestPersistentElementId> GetAnalyzableElementIds(IEnumerable<IUnitTestElement> elements)
    {
      // The set removes duplicates; for example, two dynamic MSTest rows under one parent
      // contribute a single parent id.
      var persistentIdsHashSet = new JetHashSet<UnitTestPersistentElementId>();
      using (myShellLocks.UsingReadLock())
      using (UT.ReadLock())
      {
        foreach (var element in elements)
        {
          switch (element.GetRunStrategy(myCoverageHostProvider))
          {
            case IDotNetCoreTestRunStrategy _: // .NET Core test
              // A .NET Core element without a test case of its own is credited to the nearest
              // ancestor that has one; if no element in the chain has one, nothing is added.
              var testCaseElement = TryGetAncestorElementCorrespondingToTestCase(element);
              if (testCaseElement != null)
                persistentIdsHashSet.Add(testCaseElement.Id.ToPersistent());
              break;
            case MsTestRunStrategyBase _: // MSTest
              if (element.IsOfKind(UnitTestElementKind.Test))
                persistentIdsHashSet.Add(element.IsDynamic() ? element.Parent.Id.ToPersistent() : element.Id.ToPersistent());
              break;
            default:
              if (element.IsOfKind(UnitTestElementKind.Test) && element.Children.IsEmpty())
                persistentIdsHashSet.Add(element.Id.ToPersistent());
              break;
          }
        }
      }

      // The result comes from a hash set, so its order carries no meaning.
      return persistentIdsHashSet.ToList();
    }

    /// <summary>
    /// Checks the element itself first and then each parent in turn; returns null if it reaches the
    /// root without a match.
    /// </summary>
    private IUnitTestElement TryGetAncestorElementCorrespondingToTestCase(IUnitTestElement element)
    {
      while (element != null)
      {
        if (myTestCaseMap.TestCase(element) != null)
          return element;
        element = element.Parent;
      }

      return null;
    }
  }
}
