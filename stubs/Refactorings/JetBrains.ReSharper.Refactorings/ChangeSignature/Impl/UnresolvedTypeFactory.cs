// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.ChangeSignature.Impl.UnresolvedTypeFactory): the automation of the page that
// suggests types for the unresolved types of a changed signature. Plain: it keeps what it is given.
using System.Collections.Generic;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature.Impl
{
  public class UnresolvedTypeFactory : AAutomation
  {
    public UnresolvedTypeFactory(ISolution solution, IList<UnresolvedDeclaredType> unresolvedTypes)
    {
      Solution = solution;
      UnresolvedTypes = unresolvedTypes;
    }

    public ISolution Solution { get; }
    public IList<UnresolvedDeclaredType> UnresolvedTypes { get; }
  }
}
