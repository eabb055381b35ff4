// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.ContextRange): which contexts a bound view
// of the settings reads and writes: the whole application, one context, or the layers a data context picks ("smart").
// Plain: the store has one layer, so every range reads and writes it. It was an enum before parts 034/037 called
// ContextRange.Smart(context).
using System;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  public sealed class ContextRange
  {
    public static readonly ContextRange ApplicationWide = new ContextRange("ApplicationWide");
    public static readonly ContextRange ManuallyRestrictWritesToOneContext = new ContextRange("ManuallyRestrictWritesToOneContext");

    private ContextRange(string name) { Name = name; }

    public string Name { get; }

    public static ContextRange Smart(Func<Lifetime, DataContexts, IDataContext> context) => new ContextRange("Smart");

    public override string ToString() => Name;
  }
}
