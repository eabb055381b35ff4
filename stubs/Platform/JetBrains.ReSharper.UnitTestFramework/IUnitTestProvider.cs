// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.IUnitTestProvider): a test
// framework's support (xunit, NUnit, MSTest), which says which hosts can run its tests. Plain.
using JetBrains.ProjectModel;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface IUnitTestProvider
  {
    bool IsSupported(IHostProvider hostProvider, IProject project, TargetFrameworkId targetFrameworkId);
  }
}
