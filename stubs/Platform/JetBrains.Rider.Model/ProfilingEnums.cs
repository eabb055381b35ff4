// Stand-in for enums of the IDE front end's protocol model (JetBrains.Rider.Model) that the profiler's option
// tree is keyed on. Plain.
namespace JetBrains.Rider.Model
{
  public enum Os
  {
    Windows,
    Linux,
    MacOs,
  }

  public enum Runtime
  {
    Any,
    Net,
    Mono,
    Unity,
  }

  /// <summary>The option tree names the actions Profile and AttachToProcess, the editor Run and Attach: one value each.</summary>
  public enum ProfilingAction
  {
    Profile,
    AttachToProcess,
    Run = Profile,
    Attach = AttachToProcess,
  }
}
