// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.LibrariesFlag): where a search for types looks: the
// solution only, the application, or the solution and its libraries (the members of both spellings the parts name).
namespace JetBrains.ReSharper.Psi
{
  public enum LibrariesFlag
  {
    SOLUTION_ONLY,
    APPLICATION,
    SOLUTION_AND_LIBRARIES,
    SolutionOnly = SOLUTION_ONLY,
    SolutionAndLibraries = SOLUTION_AND_LIBRARIES
  }
}
