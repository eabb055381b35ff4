/*
 * Disposable dialog for connecting; it shows a message for each attempt and raises UserCancelled.
 */
using System;

namespace Mono.Debugging.Client
{
  public interface IConnectionDialog : IDisposable
  {
    event EventHandler UserCancelled;
    void SetMessage(DebuggerStartInfo dsi, string message, bool listening, int attemptNumber);
  }
}
