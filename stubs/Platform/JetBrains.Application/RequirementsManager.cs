// Stand-in for the IDE platform's requirements (JetBrains.Application.RequirementsManager): an action waiting for
// something it needs (such as a finished analysis) tells when it starts and ends waiting.
using JetBrains.DataFlow;

namespace JetBrains.Application
{
  public class RequirementsManager
  {
    public ISignal<RequirementExecutionStatus> WaitingForRequirementSignal { get; } =
      new Signal<RequirementExecutionStatus>("RequirementsManager.WaitingForRequirementSignal");
  }
}
