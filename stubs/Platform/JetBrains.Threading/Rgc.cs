// Stand-in for the maker's threading library (JetBrains.Threading.Rgc): the kind of thread that grouped events are
// delivered on: inside the reentrancy guard, on any main-thread turn, or free-threaded.
namespace JetBrains.Threading
{
  public enum Rgc
  {
    Guarded,
    Invariant,
    FreeThreaded
  }
}
