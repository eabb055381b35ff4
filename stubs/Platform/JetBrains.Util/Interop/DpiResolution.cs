// Stand-in for the maker's utility library (JetBrains.Util.Interop.DpiResolution): a screen resolution in dots
// per inch along both axes.
namespace JetBrains.Util.Interop
{
  public readonly struct DpiResolution
  {
    public static readonly DpiResolution DeviceIndependent96Dpi = new DpiResolution(96, 96);
    public static readonly DpiResolution NotSure = DeviceIndependent96Dpi;

    /// <summary>The resolution of the current screen; here taken as 96 dots per inch.</summary>
    public static DpiResolution CurrentScreenDpi => DeviceIndependent96Dpi;

    public DpiResolution(double dpiX, double dpiY)
    {
      DpiX = dpiX;
      DpiY = dpiY;
    }

    public double DpiX { get; }

    public double DpiY { get; }

    public static DpiResolution operator *(DpiResolution resolution, double factor) =>
      new DpiResolution(resolution.DpiX * factor, resolution.DpiY * factor);

    public override string ToString() => DpiX + "x" + DpiY + " dpi";
  }
}
