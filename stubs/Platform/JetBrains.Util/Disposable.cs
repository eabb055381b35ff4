// Stand-in for the maker's utility library (JetBrains.Util.Disposable): disposables made of actions.
using System;

namespace JetBrains.Util
{
  public static class Disposable
  {
    /// <summary>Runs the action once, at the first Dispose.</summary>
    public static IDisposable CreateAction(Action action) => new ActionDisposable(action);

    /// <summary>Runs the opening now and the closing at the first Dispose.</summary>
    public static IDisposable CreateBracket(Action opening, Action closing)
    {
      opening();
      return new ActionDisposable(closing);
    }

    private sealed class ActionDisposable : IDisposable
    {
      private Action myAction;

      public ActionDisposable(Action action) { myAction = action; }

      public void Dispose() => System.Threading.Interlocked.Exchange(ref myAction, null)?.Invoke();
    }
  }
}
