// Stand-in for the maker's threading library (JetBrains.Threading.Rgc): the kind of thread that grouped events are
// delivered on.
namespace JetBrains.Threading
{
  public enum Rgc
  {
    Guarded,
    Invariant
  }
}
