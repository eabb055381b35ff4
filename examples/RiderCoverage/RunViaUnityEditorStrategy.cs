using JetBrains.ReSharper.Host.Features.UnitTesting;

namespace RiderCoverage
{
  /// <summary>
  /// Plays the Unity plugin's strategy that runs tests in the Unity editor: it knows the editor's process (here the
  /// host tells it).
  /// </summary>
  public class RunViaUnityEditorStrategy : IExternalRunnerUnitTestRunStrategy
  {
    public int? EditorProcessId { get; set; }

    public int? TryGetRunnerProcessId() => EditorProcessId;
  }
}
