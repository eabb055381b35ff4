// Stand-in for the IDE back end's installer (JetBrains.ReSharper.Host.Install.RiderBundledProductArtifact): a build
// artifact saying that a product ships inside the IDE. Plain data.
namespace JetBrains.ReSharper.Host.Install
{
  public sealed class RiderBundledProductArtifact
  {
    public RiderBundledProductArtifact(string productTechnicalName)
    {
      ProductTechnicalName = productTechnicalName;
    }

    public string ProductTechnicalName { get; }
  }
}
