using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  public interface IUnitTestSessionSnapshotGroupsInfoProvider
  {
    /// <summary>
    /// Maps the names under which the test runner groups a run's raw coverage (test case ids, task ids) to the
    /// persistent ids of the run's elements.
    /// </summary>
    IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetRawSnapshotGroupNamesToElementIdsMap(IUnitTestRun run);
  }
}
