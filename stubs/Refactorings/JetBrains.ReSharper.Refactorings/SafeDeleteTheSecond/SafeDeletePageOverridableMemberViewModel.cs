// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond.SafeDeletePageOverridableMemberViewModel): the automation of
// the page that asks what a safe delete of an overridable member removes. Plain: it keeps what it is given.
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond
{
  public class SafeDeletePageOverridableMemberViewModel : AAutomation
  {
    public SafeDeletePageOverridableMemberViewModel(SafeDeleteOverridableMemberModel model, Lifetime workflowWorkflowExecuterLifetime, IUIApplication workflowEnvironment)
    {
      Model = model;
      WorkflowWorkflowExecuterLifetime = workflowWorkflowExecuterLifetime;
      WorkflowEnvironment = workflowEnvironment;
    }

    public SafeDeleteOverridableMemberModel Model { get; }
    public Lifetime WorkflowWorkflowExecuterLifetime { get; }
    public IUIApplication WorkflowEnvironment { get; }
  }
}
