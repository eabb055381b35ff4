// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.PackageSpecification
// .SubplatformComponentForPackagingFast): the package metadata of a subplatform, a build step's result. Plain data.
using JetBrains.Application.BuildScript.Solution;

namespace JetBrains.Application.BuildScript.PackageSpecification
{
  public sealed class SubplatformComponentForPackagingFast
  {
    public SubplatformComponentForPackagingFast(SubplatformName subplatformName, JetPackageMetadata metadata)
    {
      SubplatformName = subplatformName;
      Metadata = metadata;
    }

    public SubplatformName SubplatformName { get; }
    public JetPackageMetadata Metadata { get; }
  }
}
