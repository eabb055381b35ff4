using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider
{
  /// <summary>
  /// The "Cover" unit-test host: runs tests under the coverage profiler.
  /// </summary>
  public interface ICoverageHostProvider : IHostProvider
  {
  }
}
