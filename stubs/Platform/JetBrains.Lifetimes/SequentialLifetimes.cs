// Stand-in for the maker's lifetime library (JetBrains.Lifetimes.SequentialLifetimes): a row of lifetimes nested
// in a parent, where starting the next one ends the one before.
namespace JetBrains.Lifetimes
{
  public class SequentialLifetimes
  {
    private readonly object myLock = new object();
    private readonly Lifetime myParent;
    private LifetimeDefinition myCurrent;

    public SequentialLifetimes(Lifetime parent)
    {
      myParent = parent;
    }

    /// <summary>Ends the current lifetime and runs the action with the next one.</summary>
    public void Next(System.Action<Lifetime> action) => action(Next());

    /// <summary>Ends the current lifetime; none is current until the next one.</summary>
    public void TerminateCurrent()
    {
      LifetimeDefinition current;
      lock (myLock)
      {
        current = myCurrent;
        myCurrent = null;
      }
      current?.Terminate();
    }

    /// <summary>Ends the current lifetime and starts the next one.</summary>
    public Lifetime Next()
    {
      LifetimeDefinition previous;
      LifetimeDefinition next;
      lock (myLock)
      {
        previous = myCurrent;
        myCurrent = next = new LifetimeDefinition(myParent);
      }
      previous?.Terminate();
      return next.Lifetime;
    }

    /// <summary>Starts the next lifetime and gives its definition and lifetime to the action.</summary>
    public void DefineNext(System.Action<LifetimeDefinition, Lifetime> action)
    {
      var lifetime = Next();
      LifetimeDefinition current;
      lock (myLock) current = myCurrent;
      action(current, lifetime);
    }
  }
}
