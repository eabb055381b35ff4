// Stand-in for the IDE platform's view registration (JetBrains.Application.UI.Automation.ViewAttribute): marks a class
// as the view of the automation (view model) it takes, of a given kind. A plain marker.
using System;

namespace JetBrains.Application.UI.Automation
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ViewAttribute : Attribute
  {
    public ViewAttribute()
    {
    }

    public ViewAttribute(ViewKind kind)
    {
      Kind = kind;
    }

    public ViewKind Kind { get; }
  }
}
