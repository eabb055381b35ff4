// Stand-in for the native profiler's host data (JetBrains.Profiler.Host.ApplicationInfo): an application of an
// installed Windows Store package. Plain data.
namespace JetBrains.Profiler.Host
{
  public class ApplicationInfo
  {
    public string AppUserModelId { get; set; }
  }
}
