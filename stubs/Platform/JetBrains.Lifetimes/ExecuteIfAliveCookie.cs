// Stand-in for the maker's lifetime library (JetBrains.Lifetimes): the result of running something only while a
// lifetime is alive; it converts to bool.
using System;

namespace JetBrains.Lifetimes
{
  public readonly struct ExecuteIfAliveCookie : IDisposable
  {
    public ExecuteIfAliveCookie(bool succeed)
    {
      Succeed = succeed;
    }

    public bool Succeed { get; }

    public static implicit operator bool(ExecuteIfAliveCookie cookie) => cookie.Succeed;

    public void Dispose()
    {
    }
  }
}
