// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Rgc): the thread context that grouped work
// runs in.
namespace JetBrains.Application.Threading
{
  public enum Rgc
  {
    Invariant,
    Guarded
  }
}
