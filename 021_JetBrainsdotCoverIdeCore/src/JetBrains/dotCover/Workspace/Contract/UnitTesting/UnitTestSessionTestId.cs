/*
 * Identifies a test within a unit test session by session id and persistent element id, with value
 * equality over both.
 */
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.Workspace.Contract.UnitTesting
{
  public class UnitTestSessionTestId
  {
    public UnitTestSessionTestId(string sessionId, UnitTestPersistentElementId elementId)
    {
      SessionId = sessionId;
      ElementId = elementId;
    }

    public string SessionId { get; }
    public UnitTestPersistentElementId ElementId { get; }

    public override bool Equals(object obj) => obj is UnitTestSessionTestId other && other.SessionId == SessionId && Equals(other.ElementId, ElementId);
    /// <summary>
    /// Combines the two hashes with the usual multiply-by-397 and XOR pattern; a null part
    /// contributes 0.
    /// </summary>
    public override int GetHashCode() => (SessionId?.GetHashCode() ?? 0) * 397 ^ (ElementId?.GetHashCode() ?? 0);
    public override string ToString() => SessionId + "/" + ElementId;
  }
}
