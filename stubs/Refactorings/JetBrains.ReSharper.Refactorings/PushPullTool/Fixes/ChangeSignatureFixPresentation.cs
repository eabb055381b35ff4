// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.PushPullTool.Fixes.ChangeSignatureFixPresentation): a fix that changes a signature,
// as the pull tool shows it.
using JetBrains.ReSharper.Refactorings.Common;

namespace JetBrains.ReSharper.Refactorings.PushPullTool.Fixes
{
  public class ChangeSignatureFixPresentation : FixPresentation
  {
    public ChangeSignatureFixPresentation(FixNode node, ProblemNodePresentation callPresentation) : base(node, callPresentation)
    {
    }
  }
}
