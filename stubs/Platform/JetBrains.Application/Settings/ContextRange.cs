// Stand-in for the IDE platform's settings contexts (JetBrains.Application.Settings.ContextRange): which settings
// layers a binding reads. Plain: the stand-in store has one layer, so every context reads it.
using JetBrains.Application.DataContext;

namespace JetBrains.Application.Settings
{
  public sealed class ContextRange
  {
    public static readonly ContextRange ApplicationWide = new ContextRange("ApplicationWide");

    private ContextRange(string name)
    {
      Name = name;
    }

    public string Name { get; }

    /// <summary>The layers that apply where the data context points (a solution, a project).</summary>
    public static ContextRange Smart(IDataContext dataContext) => new ContextRange("Smart");

    public override string ToString() => Name;
  }
}
