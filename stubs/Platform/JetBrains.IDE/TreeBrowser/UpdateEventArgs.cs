// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.UpdateEventArgs): a descriptor's request to update
// its views.
using System;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.IDE.TreeBrowser
{
  public class UpdateEventArgs : EventArgs
  {
    public UpdateEventArgs(UpdateKind kind, bool immediate)
    {
      Kind = kind;
      Immediate = immediate;
    }

    public UpdateKind Kind { get; }
    public bool Immediate { get; }
  }
}
