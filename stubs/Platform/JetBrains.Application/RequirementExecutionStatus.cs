// Stand-in for the IDE platform's requirements (JetBrains.Application.RequirementExecutionStatus): whether the wait
// for a requirement started or ended.
namespace JetBrains.Application
{
  public class RequirementExecutionStatus
  {
    public RequirementExecutionStatus(ExecutionState executionState)
    {
      ExecutionState = executionState;
    }

    public ExecutionState ExecutionState { get; }

    public override string ToString() => ExecutionState.ToString();
  }
}
