/*
 * Supplies no group id generator at all: TryCreate returns null for every run.
 */
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.VanillaMsTests
{
  [SolutionComponent]
  public class NullGroupIdGeneratorFactory : IGroupIdGeneratorFactory
  {
    public IGroupIdGenerator TryCreate(IUnitTestRun run)
    {
      return null;
    }
  }
}
