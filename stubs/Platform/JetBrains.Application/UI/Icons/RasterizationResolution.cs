// Stand-in for the IDE platform's icons (JetBrains.Application.UI.Icons.RasterizationResolution): the resolution
// icons are rasterized at.
namespace JetBrains.Application.UI.Icons
{
  public enum RasterizationResolution { Default, ScreenDpi, DeviceIndependent }
}
