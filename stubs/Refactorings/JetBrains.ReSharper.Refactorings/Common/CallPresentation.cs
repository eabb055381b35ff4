// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.CallPresentation): how a call that
// a pulled change affects is shown in the pull tool.
namespace JetBrains.ReSharper.Refactorings.Common
{
  public class CallPresentation : ProblemNodePresentation
  {
    public CallPresentation(ProblemNode owner) : base(owner)
    {
    }
  }
}
