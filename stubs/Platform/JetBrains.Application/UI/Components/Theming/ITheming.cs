// Stand-in for the IDE platform's theming (JetBrains.Application.UI.Components.Theming): the current colour theme,
// its colours by name, the signal of a theme switch, and a WinForms colour table from a theme. Plain: the theme is
// the Windows system colours.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Icons;
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.Components.Theming
{
  public interface ITheming : IThemedIconManager
  {
    ISimpleSignal ColorThemeChanged { get; }
    ColorTheme GetCurrentColorTheme();
  }

  public enum ThemeColor
  {
    ToolbarBackgroundGradientMiddle, ToolbarForeground, TextBoxBackground,
    TreeViewBackground, TreeViewForeground,
    TreeViewItemSelectedActiveBackground, TreeViewItemSelectedActiveBorder, TreeViewItemSelectedActiveForeground,
    TreeViewItemSelectedInactiveBackground, TreeViewItemSelectedInactiveBorder, TreeViewItemSelectedInactiveForeground,
    TooltipBackground, TooltipForeground,
    ToolWindowTreeHeaderBorder, ToolWindowTreeHeaderBackground, ToolWindowTreeHeaderForeground,
    ToolWindowTreeHeaderHoverBackground, ToolWindowTreeHeaderHoverForeground,
    ToolWindowTreeHeaderPressedBackground, ToolWindowTreeHeaderPressedForeground,
    ToolWindowTreeHeaderGlyph, ToolWindowTreeHeaderHoverGlyph, ToolWindowTreeHeaderPressedGlyph,
    ToolWindowBackground, ToolWindowForeground,
    DialogFooterBackground, DialogFooterForeground,
  }

  /// <summary>A named set of colours; a colour it does not set is taken from the Windows system colours.</summary>
  public class ColorTheme
  {
    private readonly Dictionary<ThemeColor, Color> myColors = new Dictionary<ThemeColor, Color>();

    public ColorTheme(string name) { Name = name; }

    public string Name { get; }

    public ColorTheme With(ThemeColor color, Color value)
    {
      myColors[color] = value;
      return this;
    }

    public Color GetGDIColor(ThemeColor color) => myColors.TryGetValue(color, out var value) ? value : SystemColor(color);

    private static Color SystemColor(ThemeColor color)
    {
      switch (color)
      {
        case ThemeColor.DialogFooterBackground:
        case ThemeColor.ToolbarBackgroundGradientMiddle:
        case ThemeColor.TreeViewItemSelectedInactiveBackground:
        case ThemeColor.TreeViewItemSelectedInactiveBorder:
        case ThemeColor.ToolWindowTreeHeaderBackground:
          return SystemColors.Control;
        case ThemeColor.ToolWindowTreeHeaderHoverBackground:
          return SystemColors.ControlLight;
        case ThemeColor.ToolWindowTreeHeaderBorder:
          return SystemColors.ControlDark;
        case ThemeColor.TreeViewItemSelectedActiveBackground:
        case ThemeColor.TreeViewItemSelectedActiveBorder:
        case ThemeColor.ToolWindowTreeHeaderPressedBackground:
          return SystemColors.Highlight;
        case ThemeColor.TreeViewItemSelectedActiveForeground:
        case ThemeColor.ToolWindowTreeHeaderPressedForeground:
        case ThemeColor.ToolWindowTreeHeaderPressedGlyph:
          return SystemColors.HighlightText;
        case ThemeColor.ToolWindowBackground:
        case ThemeColor.TextBoxBackground:
        case ThemeColor.TreeViewBackground:
        case ThemeColor.TooltipBackground:
          return SystemColors.Window;
        case ThemeColor.TreeViewForeground:
        case ThemeColor.TooltipForeground:
          return SystemColors.WindowText;
        default:
          return SystemColors.ControlText;
      }
    }
  }

  /// <summary>The theming of the IDE: the current colour theme.</summary>
  public class UITheming : ITheming
  {
    private readonly SimpleSignal myColorThemeChanged = new SimpleSignal("Theming.ColorThemeChanged");
    /// <summary>
    /// This stub's theme is fixed at the system theme and ColorThemeChanged is never fired, unlike
    /// the IDE platform, where the current theme follows the one the user picks.
    /// </summary>
    private ColorTheme myTheme = new ColorTheme("System");

    public ThemedIconCollection Icons { get; } = new ThemedIconCollection();
    public IProperty<string> CurrentIconTheme { get; } = new Property<string>("Theming.CurrentIconTheme");
    public ISimpleSignal ColorThemeChanged => myColorThemeChanged;

    public ColorTheme GetCurrentColorTheme() => myTheme;
  }

  /// <summary>A WinForms colour table whose toolbar colours come from a theme.</summary>
  public class ThemedColorTable : ProfessionalColorTable
  {
    private readonly ColorTheme myTheme;

    public ThemedColorTable(ColorTheme theme) { myTheme = theme; }

    public override Color ToolStripBorder => myTheme.GetGDIColor(ThemeColor.ToolWindowTreeHeaderBorder);
    public override Color ToolStripGradientMiddle => myTheme.GetGDIColor(ThemeColor.ToolbarBackgroundGradientMiddle);
  }
}
