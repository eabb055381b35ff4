// Stand-in for the native profiler's host data (JetBrains.Profiler.Host.PackageInfo): an installed Windows Store
// package. Plain data.
namespace JetBrains.Profiler.Host
{
  public class PackageInfo
  {
    public string FullName { get; set; }
    public ApplicationInfo[] Applications { get; set; }
  }
}
