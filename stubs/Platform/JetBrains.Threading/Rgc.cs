// Stand-in for the maker's threading library (JetBrains.Threading.Rgc): whether code runs inside the reentrancy guard.
namespace JetBrains.Threading
{
  public enum Rgc
  {
    Guarded,
    FreeThreaded
  }
}
