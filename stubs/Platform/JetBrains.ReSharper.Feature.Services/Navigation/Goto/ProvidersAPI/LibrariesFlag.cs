// Stand-in for the IDE's go-to features
// (JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI.LibrariesFlag): whether a search looks into
// libraries.
namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI
{
  public enum LibrariesFlag
  {
    SolutionOnly,
    SolutionAndLibraries
  }
}
