/*
 * Declares a build step that produces a Rider bundled-product artifact keyed by
 * ProductTechnicalName from DotTraceInRiderProduct, so both build scripts share one identifier.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Build;
using JetBrains.ReSharper.Host.Install;
using JetBrains.DotTrace.Ide.RiderActivator.BuildScript;

namespace JetBrains.DotTrace.Ide.RiderActivator.Install
{
  [SuppressMessage("ReSharper", "UnusedMember.Global")]
  public class AdvertiseRiderBundledPlugin
  {
    [BuildStep]
    public static RiderBundledProductArtifact ShipDotTraceWithRider()
    {
      return new RiderBundledProductArtifact(DotTraceInRiderProduct.ProductTechnicalName) ;
    }
  }
}
