// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.ReentrancyGuard): guarded main-thread
// sections. Plain: main-thread work runs at once, so every section counts as guarded.
namespace JetBrains.Application.Threading
{
  public sealed class ReentrancyGuard
  {
    public void AssertGuarded()
    {
    }
  }
}
