// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model colours: AbstractColor, RgbColor, RgbaColor,
// DualColor, ThemeColorId, ColorId): a colour given by value, by light and dark theme, or by the theme's id. Plain.
namespace JetBrains.Rider.Model
{
  public abstract class AbstractColor
  {
  }

  public class RgbColor : AbstractColor
  {
    public RgbColor(int red, int green, int blue)
    {
      Red = red;
      Green = green;
      Blue = blue;
    }

    public int Red { get; }
    public int Green { get; }
    public int Blue { get; }

    public override string ToString() => $"rgb({Red},{Green},{Blue})";
  }

  public class RgbaColor : AbstractColor
  {
    public RgbaColor(int red, int green, int blue, int alpha)
    {
      Red = red;
      Green = green;
      Blue = blue;
      Alpha = alpha;
    }

    public int Red { get; }
    public int Green { get; }
    public int Blue { get; }
    public int Alpha { get; }

    public override string ToString() => $"rgba({Red},{Green},{Blue},{Alpha})";
  }

  /// <summary>One colour for the light theme, one for the dark.</summary>
  public class DualColor : AbstractColor
  {
    public DualColor(RgbaColor lightColor, RgbaColor darkColor)
    {
      LightColor = lightColor;
      DarkColor = darkColor;
    }

    public RgbaColor LightColor { get; }
    public RgbaColor DarkColor { get; }

    public override string ToString() => $"{LightColor}/{DarkColor}";
  }

  public enum ColorId
  {
    Empty,
  }

  /// <summary>The theme's colour of the id; <see cref="ColorId.Empty"/> is the default foreground.</summary>
  public class ThemeColorId : AbstractColor
  {
    public ThemeColorId(ColorId colorId)
    {
      ColorId = colorId;
    }

    public ColorId ColorId { get; }

    public override string ToString() => "theme:" + ColorId;
  }
}
