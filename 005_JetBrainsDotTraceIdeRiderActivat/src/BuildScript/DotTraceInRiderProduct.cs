/*
 * Supplies build steps that describe this sub-platform for packaging. ProductMetaDependency emits
 * package metadata built from the static name, details and URL fields of the same class, but only
 * when the sub-platform is found among the source assemblies. A second class has a build step of
 * its own, which reports the package holding the executing assembly as invalid for zoning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Compile;
using JetBrains.Application.BuildScript.PackageSpecification;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Application.Build.Validation;
using JetBrains.Build;
using JetBrains.Application.BuildScript;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.RiderActivator.BuildScript
{
  [SuppressMessage("ReSharper", "UnusedMember.Global")]
  // ReSharper disable once InconsistentNaming
  public static class DotTraceInRiderProduct
  {
    [BuildStep]
    public static SubplatformComponentForPackagingFast[] ProductMetaDependency(AllAssembliesOnSources allassSrc)
    {
      // When the sub-platform is absent, the step returns an empty array, so it adds nothing
      // rather than failing.
      if (!allassSrc.Has(ThisSubplatformName)) return EmptyArray.GetInstance<SubplatformComponentForPackagingFast>();
      // BuildDate is read from UtcNow each time the step runs, while the version strings come from
      // global defines. ProductUrl fills both the main URL and the evaluate URL.
      return new[]  {
        new SubplatformComponentForPackagingFast(
          ThisSubplatformName ,
          new JetPackageMetadata ()
          {ProductInfo
            =new ProductInfo ()
             {SubscriptionCheckDate = UltimateLicensingConstants.ProductBuiltDateUsedForSubscriptionCheck,
              ProductPresentableName = ProductPresentableName,
              ProductTechnicalName = ProductTechnicalName,
              ProductDetails = ProductDetails,
              BuildDate = DateTime.UtcNow,
              ProductUrl = ProductUrl,
              ProductUrlEvaluate = ProductUrl,
              CompanyName = "JetBrains",
              CompanyNameLegal = "JetBrains s.r.o.",
              Version = GlobalDefines.SemanticVersion,
              VersionMarketingString = GlobalDefines.FullMarketingVersionString}})};
}
    public static readonly string ProductDetails = "dotTrace integration into Rider";
    public static readonly string ProductPresentableName = "dotTrace";
    public static readonly string ProductTechnicalName = "DotTraceRider";
    public static readonly string ProductUrl = "http://www.profiler-vendor.example/profiler/";
    /// <summary>
    /// The path / operator composes DotTrace/Ide/Rider/Activator; ProductMetaDependency checks for
    /// this same name before emitting anything.
    /// </summary>
    public static readonly SubplatformName ThisSubplatformName
      = new SubplatformName(RelativePath.Parse("DotTrace")/"Ide"/"Rider"/"Activator");
  }
}

namespace JetBrains.DotTrace.Ide.RiderActivator.Properties
{
  [SuppressMessage("ReSharper", "UnusedMember.Global")]
  [UsedImplicitly]
  public class ExemptFromZoningValidation
  {
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [BuildStep]
    public static ZonesValidationResult.PackageZoningInvalid MyZoningIsInvalid(AllAssembliesOnEverything allAssemblies)
    {
      // GetExecutingAssembly resolves to the assembly this code is compiled into, so the result
      // always names its own package.
      return ZonesValidationResult.PackageZoningInvalid.CreateForPackageOfAssembly(Assembly.GetExecutingAssembly(), allAssemblies);
    }
  }
}
