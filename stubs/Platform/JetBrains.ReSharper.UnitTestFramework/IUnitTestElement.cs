// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.IUnitTestElement,
// UnitTestElementId): a test or fixture of the user's, with the test provider that found it and the project and
// target framework it was found in. Plain data.
using JetBrains.ProjectModel;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface IUnitTestElement
  {
    UnitTestElementId Id { get; }
  }

  public class UnitTestElementId
  {
    public UnitTestElementId(IUnitTestProvider provider, IProject project, TargetFrameworkId targetFrameworkId)
    {
      Provider = provider;
      Project = project;
      TargetFrameworkId = targetFrameworkId;
    }

    public UnitTestElementId(IUnitTestProvider provider, IProject project, TargetFrameworkId targetFrameworkId, string id)
      : this(provider, project, targetFrameworkId)
    {
      Id = id;
    }

    public IUnitTestProvider Provider { get; }
    public IProject Project { get; }
    public TargetFrameworkId TargetFrameworkId { get; }

    /// <summary>The element's id within its project and framework.</summary>
    public string Id { get; }

    /// <summary>The id that stays the same across sessions and restarts.</summary>
    public UnitTestPersistentElementId ToPersistent() => new UnitTestPersistentElementId(Project?.Name, TargetFrameworkId?.Moniker, Id);

    public override string ToString() => Id;
  }
}
