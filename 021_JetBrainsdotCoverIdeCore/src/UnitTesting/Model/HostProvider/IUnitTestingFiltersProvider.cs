using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Filtering.Model.Interface;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider
{
  /// <summary>
  /// The coverage filters of unit-test runs.
  /// </summary>
  public interface IUnitTestingFiltersProvider : IFiltersProvider
  {
    ISimpleSignal FiltersChanged { get; }
  }
}
