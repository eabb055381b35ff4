// Stand-in for the IDE front end's protocol model of the performance profiler (JetBrains.Rider.Model.BeSnapshot): the
// view of an opened snapshot. Plain: it keeps its panels.
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.Rider.Model
{
  /// <summary>The profiler's view of an opened snapshot: its top methods, call tree and filters panel.</summary>
  public class BeSnapshot : BeControl
  {
    public BeSnapshot(BeControl topMethods, BeControl callTree, BeControl filtersPanel)
    {
      TopMethods = topMethods;
      CallTree = callTree;
      FiltersPanel = filtersPanel;
    }

    public BeControl TopMethods { get; }
    public BeControl CallTree { get; }
    public BeControl FiltersPanel { get; }
  }
}
