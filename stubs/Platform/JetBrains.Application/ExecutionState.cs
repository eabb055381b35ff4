// Stand-in for the IDE platform's requirements (JetBrains.Application.ExecutionState).
namespace JetBrains.Application
{
  public enum ExecutionState
  {
    Started,
    Finished
  }
}
