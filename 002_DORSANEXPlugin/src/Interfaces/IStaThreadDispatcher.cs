using System;

namespace DORSANEX.Plugin.Interfaces
{
  /// <summary>
  /// Runs actions on the IDE's main (STA) thread, in the order they are given.
  /// </summary>
  public interface IStaThreadDispatcher
  {
    void Invoke(Action action);
  }
}
