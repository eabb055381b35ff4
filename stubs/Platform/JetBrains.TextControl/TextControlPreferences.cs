// Stand-in for the IDE platform's editors (the preferences of an editor, JetBrains.TextControl): live properties.
using JetBrains.DataFlow;

namespace JetBrains.TextControl
{
  public class TextControlPreferences
  {
    public IProperty<bool> WrapLongLines { get; } = new Property<bool>("TextControlPreferences.WrapLongLines");
    public IProperty<bool> ShowHorizontalScrollbar { get; } = new Property<bool>("TextControlPreferences.ShowHorizontalScrollbar");
  }
}
