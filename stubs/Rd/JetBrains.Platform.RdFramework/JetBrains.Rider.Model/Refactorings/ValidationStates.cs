// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.ValidationStates): the outcome of
// checking an input.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum ValidationStates
  {
    Success,
    Warning,
    Error
  }
}
