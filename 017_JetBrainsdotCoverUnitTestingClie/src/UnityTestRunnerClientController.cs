/*
 * Applies the same grouping scheme to Unity test sessions, with each group name prefixed by the
 * session id and a separator. For example, session "s1" and test "t7" give the group "s1|t7", and
 * time outside tests goes to "s1|Auxiliary".
 */
using JetBrains.Profiler.Api;

namespace JetBrains.dotCover.UnitTesting.ClientController.New
{
  public static class SpecialGroupNames
  {
    public const string AuxiliaryGroupName = "Auxiliary";
    public const string SessionIdSeparator = "|";
  }

  // Think before renaming: API can be used in test code and runner host
  public class UnityTestRunnerClientController
  {
    private readonly string mySessionId;

    public UnityTestRunnerClientController(string sessionId)
    {
      mySessionId = sessionId;
    }

    public void OnSessionStarted()  
    {
      MeasureProfiler.StartCollectingData(mySessionId + SpecialGroupNames.SessionIdSeparator + SpecialGroupNames.AuxiliaryGroupName);
    }

    public void OnTestStarted(string testId)
    {
      // A null testId yields "s1|", because string concatenation treats null as empty.
      MeasureProfiler.StartCollectingData(mySessionId + SpecialGroupNames.SessionIdSeparator + testId);
    }

    public void OnTestFinished()
    {
      // Ending a test sends collection back to the session's auxiliary group instead of stopping
      // it.
      MeasureProfiler.StartCollectingData(mySessionId + SpecialGroupNames.SessionIdSeparator + SpecialGroupNames.AuxiliaryGroupName);
    }

    public void OnSessionFinished()
    {
      MeasureProfiler.SaveData();
    }
  }
}
