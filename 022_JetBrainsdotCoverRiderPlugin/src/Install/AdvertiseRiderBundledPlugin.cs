/*
 * Build step that declares dotCover a product bundled with Rider, identified by the plugin
 * product's technical name.
 */
using JetBrains.Build;
using JetBrains.dotCover.RiderPlugin.BuildScript;
using JetBrains.ReSharper.Host.Install;

#pragma warning disable 1591

namespace JetBrains.dotCover.RiderPlugin.Install
{
  public static class AdvertiseRiderBundledPlugin
  {
    [BuildStep]
    public static RiderBundledProductArtifact ShipDotCoverWithRider()
    {
      return new RiderBundledProductArtifact(DotCoverRiderPluginProduct.ProductTechnicalName);
    }
  }
}
