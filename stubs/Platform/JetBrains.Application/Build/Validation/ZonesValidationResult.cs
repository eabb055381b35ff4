// Stand-in for the IDE platform's build validation (JetBrains.Application.Build.Validation.ZonesValidationResult):
// the results of checking the packages' zone markers. Plain data.
using System.Reflection;
using JetBrains.Application.BuildScript.Solution;

namespace JetBrains.Application.Build.Validation
{
  public static class ZonesValidationResult
  {
    /// <summary>A package whose zoning is known to be invalid, so the validation passes over it.</summary>
    public sealed class PackageZoningInvalid
    {
      private PackageZoningInvalid(string packageName)
      {
      }

      public static PackageZoningInvalid CreateForPackageOfAssembly(Assembly assembly, AllAssembliesOnEverything allAssemblies) =>
        new PackageZoningInvalid(assembly.GetName().Name);
    }
  }
}
