// Stand-in for the maker's lifetime library (JetBrains.Lifetimes.LifetimeDefinition): owns a lifetime and
// ends it; termination actions run once, in reverse order of registration; nested definitions end with their parent.
using System;
using System.Collections.Generic;

namespace JetBrains.Lifetimes
{
  public class LifetimeDefinition : IDisposable
  {
    public static readonly LifetimeDefinition Terminated = CreateTerminated();

    private readonly object myLock = new object();
    private readonly List<Action> myActions = new List<Action>();
    private bool myIsAlive = true;

    public string Id { get; set; }

    public LifetimeDefinition()
    {
    }

    public LifetimeDefinition(Lifetime parent)
    {
      if (!parent.IsAlive)
      {
        myIsAlive = false;
        return;
      }
      parent.OnTermination(Terminate);
    }

    public Lifetime Lifetime => new Lifetime(this);

    public bool IsAlive
    {
      get { lock (myLock) return myIsAlive; }
    }

    public bool IsTerminated => !IsAlive;

    internal void Add(Action action)
    {
      lock (myLock)
      {
        if (myIsAlive)
        {
          myActions.Add(action);
          return;
        }
      }
      action();
    }

    public void Terminate()
    {
      Action[] actions;
      lock (myLock)
      {
        if (!myIsAlive) return;
        myIsAlive = false;
        actions = myActions.ToArray();
        myActions.Clear();
      }
      List<Exception> errors = null;
      for (var i = actions.Length - 1; i >= 0; i--)
      {
        try
        {
          actions[i]();
        }
        catch (Exception e)
        {
          (errors = errors ?? new List<Exception>()).Add(e);
        }
      }
      if (errors != null)
        throw new AggregateException(errors);
    }

    public void Dispose() => Terminate();

    public override string ToString() => (Id ?? "Lifetime") + (IsAlive ? "" : " (terminated)");

    private static LifetimeDefinition CreateTerminated()
    {
      var definition = new LifetimeDefinition { Id = "Terminated" };
      definition.Terminate();
      return definition;
    }
  }
}
