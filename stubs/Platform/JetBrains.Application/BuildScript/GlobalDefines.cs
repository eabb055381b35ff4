// Stand-in for the IDE platform's build constants (JetBrains.Application.BuildScript.GlobalDefines): the
// product's version as the build stamps it. Plain: the version of this stand-in assembly.
namespace JetBrains.Application.BuildScript
{
  public static class GlobalDefines
  {
    public static string SemanticVersion => typeof(GlobalDefines).Assembly.GetName().Version.ToString(3);

    public static string FullMarketingVersionStringWithoutSpaces => SemanticVersion;

    public static string FullMarketingVersionString => SemanticVersion;
  }
}
