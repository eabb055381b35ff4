// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.DefaultParameterSelection): what
// a changed signature passes for a new parameter at the existing calls.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum DefaultParameterSelection
  {
    NonCompilable,
    Default,
    Unique,
    NewLocal,
    ResolveByTool,
    SpecifyValue
  }
}
