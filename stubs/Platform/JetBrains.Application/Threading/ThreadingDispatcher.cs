// Stand-in for the IDE platform's threading (the dispatcher of the main thread). Plain: there is no message loop here,
// main-thread work runs at once on the calling thread, so every thread has access.
namespace JetBrains.Application.Threading
{
  public sealed class ThreadingDispatcher
  {
    public static readonly ThreadingDispatcher Instance = new ThreadingDispatcher();

    public void AssertAccess()
    {
    }
  }
}
