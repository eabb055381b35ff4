// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.UnitTestPersistentElementId): a
// test's id that stays the same across sessions and restarts: project, framework and id. Plain data, equal by value.
namespace JetBrains.ReSharper.UnitTestFramework
{
  public sealed class UnitTestPersistentElementId
  {
    public UnitTestPersistentElementId(string projectId, string targetFrameworkId, string id)
    {
      ProjectId = projectId;
      TargetFrameworkId = targetFrameworkId;
      Id = id;
    }

    public string ProjectId { get; }
    public string TargetFrameworkId { get; }
    public string Id { get; }

    public override bool Equals(object obj) =>
      obj is UnitTestPersistentElementId other && other.ProjectId == ProjectId && other.TargetFrameworkId == TargetFrameworkId && other.Id == Id;

    public override int GetHashCode() => ((ProjectId?.GetHashCode() ?? 0) * 397 ^ (TargetFrameworkId?.GetHashCode() ?? 0)) * 397 ^ (Id?.GetHashCode() ?? 0);

    public override string ToString() => $"{ProjectId}/{TargetFrameworkId}/{Id}";
  }
}
