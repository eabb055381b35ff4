// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.ChangeSignature.Impl.UnresolvedDeclaredType): a type of a changed signature that
// doesn't resolve, the types it may mean and the one chosen. Plain: it keeps what it is given.
using System.Collections.Generic;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature.Impl
{
  public class UnresolvedDeclaredType
  {
    public UnresolvedDeclaredType(string name, IList<ITypeElement> candidates)
    {
      Name = name;
      Candidates = candidates;
    }

    public string Name { get; }
    public IList<ITypeElement> Candidates { get; }

    public ITypeElement Resolution { get; set; }

    public override string ToString() => Name;
  }
}
