// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi declared elements): the base of the stand-in's elements, which know the declarations made for them.
using System.Collections.Generic;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  public abstract class PsiDeclaredElementBase : IDeclaredElement
  {
    private readonly List<IDeclaration> myDeclarations = new List<IDeclaration>();

    protected PsiDeclaredElementBase(string shortName)
    {
      ShortName = shortName;
    }

    public string ShortName { get; }

    public IList<IDeclaration> GetDeclarations() => myDeclarations.ToArray();

    internal void AddDeclaration(IDeclaration declaration) => myDeclarations.Add(declaration);

    public override string ToString() => ShortName;
  }
}
