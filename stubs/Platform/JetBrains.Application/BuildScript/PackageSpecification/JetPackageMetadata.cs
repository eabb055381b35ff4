// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.PackageSpecification
// .JetPackageMetadata): what a package says about itself. Plain data.
namespace JetBrains.Application.BuildScript.PackageSpecification
{
  public sealed class JetPackageMetadata
  {
    public ProductInfo ProductInfo { get; set; }
  }
}
