/*
 * Builds, for a unit test run, a map from the ids that identify tests in coverage snapshots to
 * persistent unit test element ids. The id scheme is chosen by the run's strategy. For dotnet
 * vstest runs, the TestCase.Id property is used, or a computed id if it is missing. For MSTest
 * runs, an Id is read by reflection, but only when the runtime environment implements
 * IRequireInProcDataCollectorForProfiling. Otherwise the map comes from GetTaskIdsToElementIdsMap.
 * The whole lookup runs under both the shell read lock and UT.ReadLock.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Security.Cryptography;
  using System.Text;

  using JetBrains.Application.Threading;
  using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
  using JetBrains.ProjectModel;
  using JetBrains.ReSharper.TaskRunnerFramework;
  using JetBrains.ReSharper.UnitTestFramework;
  using JetBrains.ReSharper.UnitTestFramework.DotNetCore;
  using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
  using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1;
  using JetBrains.ReSharper.UnitTestFramework.Launch;
  using JetBrains.ReSharper.UnitTesting.MSTest.Provider.Execution;
  using JetBrains.ReSharper.UnitTesting.MSTest.Provider.New;
  using JetBrains.Util;

  [SolutionComponent]
  internal partial class UnitTestSessionSnapshotGroupsInfoProvider : IUnitTestSessionSnapshotGroupsInfoProvider
  {
    private readonly ILogger myLogger;
    private readonly IShellLocks myShellLocks;
    private readonly IDotNetVsTestCaseMap myDotNetVsTestCaseMap;
    private readonly IMsTestTestCaseMap myMsTestTestCaseMap;

    public UnitTestSessionSnapshotGroupsInfoProvider(
      ILogger logger,
      IShellLocks shellLocks,
      IDotNetVsTestCaseMap dotNetVsTestCaseMap,
      IMsTestTestCaseMap msTestTestCaseMap)
    {
      this.myLogger = logger;
      this.myShellLocks = shellLocks;
      this.myDotNetVsTestCaseMap = dotNetVsTestCaseMap;
      this.myMsTestTestCaseMap = msTestTestCaseMap;
    }

    public IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetRawSnapshotGroupNamesToElementIdsMap(
      IUnitTestRun run)
    {
      using (this.myShellLocks.UsingReadLock())
      {
        using (UT.ReadLock())
        {
          // The strategy checks run in order, so a strategy matching the first check never reaches
          // the MSTest branch.
          if (run.RunStrategy is IDotNetCoreTestRunStrategy)
            return this.GetDotNetVsTestTestCaseIdsToElementIdsMap(run);
          if (run.RunStrategy is MsTestRunStrategyBase)
            return !(run.RuntimeEnvironment is IRequireInProcDataCollectorForProfiling) ? new Dictionary<string, UnitTestPersistentElementId[]>() : this.GetMsTestTestCaseIdsToElementIdsMap(run);
          return this.GetTaskIdsToElementIdsMap(run);
        }
      }
    }

    private IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetDotNetVsTestTestCaseIdsToElementIdsMap(
      IUnitTestRun run)
    {
      Dictionary<string, UnitTestPersistentElementId[]> dictionary = new Dictionary<string, UnitTestPersistentElementId[]>();
      foreach (IUnitTestElement element in run.Elements)
      {
        TestCase testCase = this.myDotNetVsTestCaseMap.TestCase(element);
        if (testCase != null)
        {
          string testCaseId = Properties.Get<string>(testCase.Properties, "TestCase.Id");
          // A missing or empty TestCase.Id falls back to an id computed from the test case's
          // properties; the fallback is only traced.
          if (StringUtil.IsNullOrEmpty(testCaseId))
          {
            testCaseId = UnitTestSessionSnapshotGroupsInfoProvider.CalculateDotNetVsTestTestCaseId(testCase);
            this.myLogger.Trace("Failed to get \"TestCase.Id\" property for TestCase {0}, using calculated Id={1}", testCase.FullyQualifiedName, testCaseId);
          }
          // Each key maps to a one-element array. If two elements share an id, the later one
          // overwrites the earlier.
          dictionary[testCaseId] = new UnitTestPersistentElementId[1]
          {
            element.Id.ToPersistent()
          };
        }
      }
      return dictionary;
    }

    /// <summary>
    /// Joins executor URI, source and fully qualified name, hashes the UTF-16 bytes with SHA-1, and
    /// builds a Guid from the first 16 of the 20 hash bytes. If the source file exists, only its
    /// file name is used.
    /// </summary>
    private static string CalculateDotNetVsTestTestCaseId(TestCase testCase)
    {
      string source = Properties.Get<string>(testCase.Properties, "TestCase.Source");
      if (File.Exists(source))
        source = Path.GetFileName(source);
      // The Uri constructor throws if the property is null or not a valid URI, and the exception
      // propagates to the caller.
      Uri executorUri = new Uri(Properties.Get<string>(testCase.Properties, "TestCase.ExecutorUri"));
      string fullyQualifiedName = Properties.Get<string>(testCase.Properties, "TestCase.FullyQualifiedName");
      string hashedText = string.Format("{0}{1}{2}", executorUri, source, fullyQualifiedName);
      using (HashAlgorithm hashAlgorithm = SHA1.Create())
      {
        byte[] hash = hashAlgorithm.ComputeHash(Encoding.Unicode.GetBytes(hashedText));
        byte[] buffer = new byte[16];
        Array.Copy(hash, buffer, 16);
        Guid guid = new Guid(buffer);
        return guid.ToString();
      }
    }

    private IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetMsTestTestCaseIdsToElementIdsMap(
      IUnitTestRun run)
    {
      Dictionary<string, UnitTestPersistentElementId[]> dictionary = new Dictionary<string, UnitTestPersistentElementId[]>();
      foreach (IUnitTestElement element in run.Elements)
      {
        object testCase = this.myMsTestTestCaseMap.TestCase<object>(element);
        // The test case is only known as object, so Id is read by reflection. A missing test case,
        // missing property or null value skips the element.
        object testCaseId = testCase == null ? null : testCase.GetType().GetProperty("Id")?.GetValue(testCase);
        if (testCaseId != null)
          dictionary[testCaseId.ToString()] = new UnitTestPersistentElementId[1]
          {
            element.Id.ToPersistent()
          };
      }
      return dictionary;
    }

    /// <summary>
    /// Adds leaf Test elements under element to result, depth first. If includeElement rejects a
    /// node, its whole subtree is skipped. A Test element with children is not added itself, but
    /// its children are still visited.
    /// </summary>
    private static void CollectLeafTestElementsRec(
      IUnitTestElement element,
      Func<IUnitTestElement, bool> includeElement,
      ICollection<IUnitTestElement> result)
    {
      if (!includeElement(element))
        return;
      if (element.IsOfKind(UnitTestElementKind.Test) && element.Children.IsEmpty())
        result.Add(element);
      foreach (IUnitTestElement child in element.Children)
        UnitTestSessionSnapshotGroupsInfoProvider.CollectLeafTestElementsRec(child, includeElement, result);
    }
  }
}
