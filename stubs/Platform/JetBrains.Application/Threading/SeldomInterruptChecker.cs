// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.SeldomInterruptChecker): checks now and
// then, in a long loop, whether the work is to be interrupted.
namespace JetBrains.Application.Threading
{
  public class SeldomInterruptChecker
  {
    private int myCount;

    /// <summary>Every hundredth call checks the running interruptable activity.</summary>
    public void CheckForInterrupt()
    {
      if (++myCount % 100 == 0) InterruptableActivityCookie.CheckAndThrow();
    }
  }
}
