using JetBrains.dotCover.Core.Filtering.Model.Interface;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  /// <summary>
  /// The coverage and attribute filters of a solution built by the game engine.
  /// </summary>
  public interface IRiderUnityFiltersProvider : IFiltersProvider
  {
  }
}
