// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading): the shell's task host, which
// ShellLocks also is.
using JetBrains.Application.Threading.Tasks;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }

    /// <summary>The main thread's dispatcher.</summary>
    ThreadingDispatcher Dispatcher { get; }
  }

  /// <summary>Runs work on the main thread: at once here, where there is no message loop (see ShellLocks).</summary>
  public class ThreadingDispatcher
  {
    private readonly object myLock = new object();

    public void Invoke(string name, System.Action action)
    {
      lock (myLock) action();
    }
  }

  public static class ThreadingEx
  {
    /// <summary>Runs the action on the main thread: at once here.</summary>
    public static void ExecuteOrQueue(this IThreading threading, string name, System.Action action) => threading.Dispatcher.Invoke(name, action);
  }
}
