using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  public interface ISolutionCoverageDataLocationProvider
  {
    /// <summary>
    /// The folder of the solution's coverage data.
    /// </summary>
    FileSystemPath GetDirectory();
  }
}
