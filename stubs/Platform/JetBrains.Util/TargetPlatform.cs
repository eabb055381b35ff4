// Stand-in for the maker's utility library (the processor platform a process runs on).
namespace JetBrains.Util
{
  public enum TargetPlatform
  {
    AnyCpu,
    X86,
    X64,
    Arm64
  }
}
