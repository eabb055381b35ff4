using System.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  /// <summary>
  /// Starts the Unity coverage service and keeps the connection to it.
  /// </summary>
  public interface IRiderUnityCoverageController
  {
    /// <summary>
    /// True once the service that runs the editor of the process is connected; false when there is none.
    /// </summary>
    Task<bool> EnsureUnityCoverageServiceIsConnected(int unityEditorProcessId);

    /// <summary>
    /// Fired when the connected service goes away.
    /// </summary>
    ISimpleSignal UnityCoverageServiceDisconnected { get; }

    /// <summary>
    /// Hands the service's results to the handler for the lifetime.
    /// </summary>
    void AdviseOnCoverageResults(Lifetime lifetime, IRiderUnityCoverageResultsHandler coverageResultsHandler);
  }
}
