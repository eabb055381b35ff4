using System;
using JetBrains.Core;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// Names a signal that the workspace raises; a receiver delivers it.
  /// </summary>
  public class WorkspaceSignalId
  {
    public WorkspaceSignalId(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public void Advise(Lifetime lifetime, IWorkspaceSignalReceiver receiver, Action handler) => receiver.Advise(lifetime, this, handler);

    /// <summary>
    /// Fires the signal each time the workspace raises this one.
    /// </summary>
    public void Advise(Lifetime lifetime, IWorkspaceSignalReceiver receiver, ISignal<Unit> signal) =>
      receiver.Advise(lifetime, this, () => signal.Fire(Unit.Instance));

    public override bool Equals(object obj) => obj is WorkspaceSignalId other && other.Name == Name;
    public override int GetHashCode() => Name.GetHashCode();
    public override string ToString() => Name;
  }

  public interface IWorkspaceSignalReceiver
  {
    void Advise(Lifetime lifetime, WorkspaceSignalId signalId, Action handler);
  }
}
