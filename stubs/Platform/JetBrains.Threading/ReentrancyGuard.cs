// Stand-in for the maker's threading library (JetBrains.Threading.ReentrancyGuard): runs named actions one at a
// time on the UI thread; an action asked for while another runs is refused (TryExecute) or queued until the running
// one ends (ExecuteOrQueue).
using System;
using System.Collections.Generic;

namespace JetBrains.Threading
{
  public class ReentrancyGuard
  {
    private readonly Queue<Action> myQueue = new Queue<Action>();
    private int myDepth;

    public static ReentrancyGuard Current { get; } = new ReentrancyGuard();

    public bool IsGuarded => myDepth > 0;

    /// <summary>Runs the action unless another guarded action is running; tells whether it ran.</summary>
    public bool TryExecute(string name, Action action)
    {
      if (IsGuarded) return false;
      Execute(name, action);
      return true;
    }

    /// <summary>Runs the action under the guard, then what was queued meanwhile.</summary>
    public void Execute(string name, Action action)
    {
      myDepth++;
      try
      {
        action();
      }
      finally
      {
        myDepth--;
      }
      if (myDepth == 0)
        while (myQueue.Count > 0)
          Execute(name, myQueue.Dequeue());
    }

    public void ExecuteOrQueue(string name, Action action)
    {
      if (IsGuarded) myQueue.Enqueue(action);
      else Execute(name, action);
    }

    public void ExecuteOrQueue(string name, Action action, JetBrains.Util.Threading.Tasks.TaskPriority priority) => ExecuteOrQueue(name, action);

    public void AssertGuarded()
    {
      if (!IsGuarded) throw new InvalidOperationException("Not inside a guarded execution");
    }
  }
}
