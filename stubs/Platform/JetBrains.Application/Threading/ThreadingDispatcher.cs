// Stand-in for the IDE platform's threading (the dispatcher of the main thread). Plain: there is no message loop here,
// main-thread work runs at once on the calling thread, so every thread has access.
namespace JetBrains.Application.Threading
{
  public sealed class ThreadingDispatcher
  {
    public static readonly ThreadingDispatcher Instance = new ThreadingDispatcher();

    private readonly object myLock = new object();

    public void AssertAccess()
    {
    }

    public bool CheckAccess() => true;

    /// <summary>Runs the action on the main thread: at once here, one at a time.</summary>
    public void Invoke(string name, System.Action action)
    {
      lock (myLock) action();
    }

    /// <summary>Queues the action for the main thread: here it runs at once.</summary>
    public void BeginInvoke(string name, System.Action action) => Invoke(name, action);
  }
}
