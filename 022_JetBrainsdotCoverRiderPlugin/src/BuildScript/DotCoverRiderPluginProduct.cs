namespace JetBrains.dotCover.RiderPlugin.BuildScript
{
  /// <summary>
  /// The product that the plugin ships as inside the IDE.
  /// </summary>
  public static class DotCoverRiderPluginProduct
  {
    public const string ProductTechnicalName = "CoveragePlugin";
  }
}
