// Stand-in for DevExpress Utils (DevExpress.Utils): the look of a part of a control (colours, font, alignment) and
// which of its values are in use; enums of the suite.
using System.Drawing;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
  public class AppearanceObject
  {
    private Color myBackColor = Color.Empty, myForeColor = Color.Empty;
    private Font myFont;

    public AppearanceObject() { }

    public AppearanceOptions Options { get; } = new AppearanceOptions();
    public TextOptions TextOptions { get; } = new TextOptions();

    public Color BackColor { get => myBackColor; set { myBackColor = value; Options.UseBackColor = true; } }
    public Color BackColor2 { get; set; }
    public Color ForeColor { get => myForeColor; set { myForeColor = value; Options.UseForeColor = true; } }
    public Color BorderColor { get; set; }
    public Font Font { get => myFont ?? System.Windows.Forms.Control.DefaultFont; set { myFont = value; Options.UseFont = value != null; } }

    public Color GetBackColor() => myBackColor.IsEmpty ? SystemColors.Window : myBackColor;
    public Color GetForeColor() => myForeColor.IsEmpty ? SystemColors.WindowText : myForeColor;
    public Font GetFont() => Font;

    public void FillRectangle(GraphicsCache cache, Rectangle bounds)
    {
      using (var brush = new SolidBrush(GetBackColor())) cache.Graphics.FillRectangle(brush, bounds);
    }

    /// <summary>
    /// Draws with the default GDI+ string format, so TextOptions.HAlignment has no effect here,
    /// while the DevExpress appearance lays text out by its text options.
    /// </summary>
    public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
    {
      using (var brush = new SolidBrush(GetForeColor())) cache.Graphics.DrawString(text ?? "", GetFont(), brush, bounds);
    }

    public void Assign(AppearanceObject other)
    {
      if (other == null) return;
      myBackColor = other.myBackColor;
      myForeColor = other.myForeColor;
      myFont = other.myFont;
      BackColor2 = other.BackColor2;
      BorderColor = other.BorderColor;
      Options.Assign(other.Options);
      TextOptions.HAlignment = other.TextOptions.HAlignment;
    }
  }

  public class AppearanceOptions
  {
    public bool UseBackColor { get; set; }
    public bool UseForeColor { get; set; }
    public bool UseFont { get; set; }
    public bool UseBorderColor { get; set; }
    public bool UseTextOptions { get; set; }

    public void Assign(AppearanceOptions other)
    {
      UseBackColor = other.UseBackColor;
      UseForeColor = other.UseForeColor;
      UseFont = other.UseFont;
      UseBorderColor = other.UseBorderColor;
      UseTextOptions = other.UseTextOptions;
    }
  }

  public class TextOptions
  {
    public HorzAlignment HAlignment { get; set; }
  }

  public enum HorzAlignment { Default, Near, Center, Far }
}

namespace DevExpress.Utils
{
  /// <summary>A control's named styles (appearances), by name.</summary>
  public class ViewStyleHashtable : System.Collections.Hashtable
  {
  }
}
