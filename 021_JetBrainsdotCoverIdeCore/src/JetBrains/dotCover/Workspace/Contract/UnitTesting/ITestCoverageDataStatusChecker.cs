namespace JetBrains.dotCover.Workspace.Contract.UnitTesting
{
  public interface ITestCoverageDataStatusChecker
  {
    /// <summary>
    /// True when the test's coverage was taken from the code as it is built now.
    /// </summary>
    bool CoverageDataIsUpToDate(UnitTestSessionTestId testId);

    WorkspaceSignalId GetCoverageDataChangedSignalId();
  }
}
