// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.PackageSpecification.ProductInfo):
// the product a package belongs to, as the licensing and the about box show it. Plain data.
using System;

namespace JetBrains.Application.BuildScript.PackageSpecification
{
  public sealed class ProductInfo
  {
    public DateTime SubscriptionCheckDate { get; set; }
    public string ProductPresentableName { get; set; }
    public string ProductTechnicalName { get; set; }
    public string ProductDetails { get; set; }
    public DateTime BuildDate { get; set; }
    public string ProductUrl { get; set; }
    public string ProductUrlEvaluate { get; set; }
    public string CompanyName { get; set; }
    public string CompanyNameLegal { get; set; }
    public string Version { get; set; }
    public string VersionMarketingString { get; set; }
  }
}
