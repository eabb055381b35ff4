/*
 * Provides the colors of a tree view's parts: background, item selection in active and inactive
 * focus, tooltips, and column headers in normal, hover and pressed states. The base class returns
 * Windows system colors. A subclass reads each color from the current color theme on every access
 * and raises Changed whenever the theme changes. Consumers read the properties again on Changed.
 */
using System;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DataFlow;
using DevExpress.Utils;
using Color = System.Drawing.Color;
using SystemColors = System.Drawing.SystemColors;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Each property is virtual, so a subclass can replace any subset of the colors and fall back to
  /// the system colors for the rest.
  /// </summary>
  public class TreeModelViewColorScheme
  {
    /// <summary>
    /// The base class never raises this itself; RaiseChanged is for subclasses whose colors can
    /// change.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// Does nothing when there are no subscribers.
    /// </summary>
    protected void RaiseChanged()
    {
      if (Changed != null)
      {
        Changed(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Normal items use the window colors, active selection uses the highlight pair, and inactive
    /// selection uses the neutral control colors.
    /// </summary>
    public virtual Color Background
    {
      get
      {
        return SystemColors.Window;
      }
    }

    public virtual Color Foreground
    {
      get
      {
        return SystemColors.WindowText;
      }
    }

    public virtual Color SelectedActiveItemBackground
    {
      get
      {
        return SystemColors.Highlight;
      }
    }

    public virtual Color SelectedActiveItemBorder
    {
      get
      {
        return SystemColors.Highlight;
      }
    }

    public virtual Color SelectedActiveItemForeground
    {
      get
      {
        return SystemColors.HighlightText;
      }
    }

    public virtual Color SelectedInactiveItemBackground
    {
      get
      {
        return SystemColors.Control;
      }
    }

    public virtual Color SelectedInactiveItemBorder
    {
      get
      {
        return SystemColors.Control;
      }
    }

    public virtual Color SelectedInactiveItemForeground
    {
      get
      {
        return SystemColors.ControlText;
      }
    }

    public virtual Color TooltipBackground
    {
      get
      {
        return SystemColors.Window;
      }
    }

    public virtual Color TooltipForeground
    {
      get
      {
        return SystemColors.WindowText;
      }
    }

    /// <summary>
    /// Column headers use the control colors normally, a lighter control background on hover, and
    /// the highlight pair while pressed.
    /// </summary>
    public virtual Color ColumnHeaderBorder
    {
      get
      {
        return SystemColors.ControlDark;
      }
    }
    public virtual Color ColumnHeaderBackground
    {
      get
      {
        return SystemColors.Control;
      }
    }
    public virtual Color ColumnHeaderForeground
    {
      get
      {
        return SystemColors.ControlText;
      }
    }

    public virtual Color ColumnHeaderHoverBackground
    {
      get
      {
        return SystemColors.ControlLight;
      }
    }
    public virtual Color ColumnHeaderHoverForeground
    {
      get
      {
        return SystemColors.ControlText;
      }
    }

    public virtual Color ColumnHeaderPressedBackground
    {
      get
      {
        return SystemColors.Highlight;
      }
    }
    public virtual Color ColumnHeaderPressedForeground
    {
      get
      {
        return SystemColors.HighlightText;
      }
    }

    public virtual Color ColumnHeaderGlyph
    {
      get
      {
        return SystemColors.ControlText;
      }
    }
    public virtual Color ColumnHeaderHoverGlyph
    {
      get
      {
        return SystemColors.ControlText;
      }
    }
    public virtual Color ColumnHeaderPressedGlyph
    {
      get
      {
        return SystemColors.HighlightText;
      }
    }
  }

  /// <summary>
  /// Maps every color to an entry of the current tool window color theme, so it overrides each
  /// property of the base class.
  /// </summary>
  public class TreeModelViewToolWindowColorScheme : TreeModelViewColorScheme
  {
    readonly private ITheming myThemeManager;

    public TreeModelViewToolWindowColorScheme(Lifetime lifetime, [JetBrains.Annotations.NotNull] ITheming themeManager)
    {
      // Every property getter dereferences the theme manager, so null is rejected here rather than
      // on the first paint.
      if (themeManager == null)
      {
        throw new ArgumentNullException("themeManager");
      }

      myThemeManager = themeManager;

      // Each theme change raises Changed for as long as the lifetime lasts; the subscription ends
      // with it.
      myThemeManager.ColorThemeChanged.Advise(lifetime, RaiseChanged);
    }

    public override Color Background
    {
      get
      {
        // The theme is looked up on every get rather than cached, so the value always comes from
        // the theme current at that moment.
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewBackground);
      }
    }

    public override Color Foreground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewForeground);
      }
    }

    public override Color SelectedActiveItemBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedActiveBackground);
      }
    }

    public override Color SelectedActiveItemBorder
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedActiveBorder);
      }
    }

    public override Color SelectedActiveItemForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedActiveForeground);
      }
    }

    public override Color SelectedInactiveItemBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedInactiveBackground);
      }
    }

    public override Color SelectedInactiveItemBorder
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedInactiveBorder);
      }
    }

    public override Color SelectedInactiveItemForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TreeViewItemSelectedInactiveForeground);
      }
    }

    public override Color TooltipBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TooltipBackground);
      }
    }

    public override Color TooltipForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.TooltipForeground);
      }
    }

    public override Color ColumnHeaderBorder
    {
      get
      {
        // Header colors come from the tool window tree header entries of the theme, not from the
        // generic tree view entries.
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderBorder);
      }
    }

    public override Color ColumnHeaderBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderBackground);
      }
    }

    public override Color ColumnHeaderForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderForeground);
      }
    }

    public override Color ColumnHeaderHoverBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderHoverBackground);
      }
    }
    public override Color ColumnHeaderHoverForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderHoverForeground);
      }
    }

    public override Color ColumnHeaderPressedBackground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderPressedBackground);
      }
    }
    public override Color ColumnHeaderPressedForeground
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderPressedForeground);
      }
    }

    public override Color ColumnHeaderGlyph
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderGlyph);
      }
    }
    public override Color ColumnHeaderHoverGlyph
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderHoverGlyph);
      }
    }
    public override Color ColumnHeaderPressedGlyph
    {
      get
      {
        return myThemeManager.GetCurrentColorTheme().GetGDIColor(ThemeColor.ToolWindowTreeHeaderPressedGlyph);
      }
    }
  }
}
