namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System.Collections.Generic;
  using System.Linq;

  using JetBrains.ReSharper.UnitTestFramework;
  using JetBrains.ReSharper.UnitTestFramework.Launch;

  internal partial class UnitTestSessionSnapshotGroupsInfoProvider
  {
    /// <summary>
    /// The runner collects coverage per task (see the task runner's client controller): a task's data belongs to the
    /// leaf tests of its element that the run runs.
    /// </summary>
    private IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetTaskIdsToElementIdsMap(IUnitTestRun run)
    {
      var runElements = new HashSet<IUnitTestElement>(run.Elements);
      var dictionary = new Dictionary<string, UnitTestPersistentElementId[]>();
      foreach (var element in runElements)
      {
        var task = run.GetRemoteTaskForElement(element);
        if (task == null)
          continue;
        var leafTests = new List<IUnitTestElement>();
        CollectLeafTestElementsRec(element, runElements.Contains, leafTests);
        if (leafTests.Count > 0)
          dictionary[task.TaskId] = leafTests.Select(test => test.Id.ToPersistent()).ToArray();
      }
      return dictionary;
    }
  }
}
