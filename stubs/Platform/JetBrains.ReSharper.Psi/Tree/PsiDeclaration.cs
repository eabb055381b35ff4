// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range; a declaration node registers itself with its declared element.
namespace JetBrains.ReSharper.Psi.Tree
{
  public class PsiDeclaration : PsiTreeNode, IDeclaration
  {
    public PsiDeclaration(IDeclaredElement declaredElement, int startOffset, int endOffset) : base(startOffset, endOffset)
    {
      DeclaredElement = declaredElement;
      (declaredElement as PsiDeclaredElementBase)?.AddDeclaration(this);
    }

    /// <summary>The declaration of an element in a tree of the code model, with no text.</summary>
    public PsiDeclaration(IPsiServices services, IDeclaredElement declaredElement) : base(services)
    {
      DeclaredElement = declaredElement;
      (declaredElement as PsiDeclaredElementBase)?.AddDeclaration(this);
    }

    public IDeclaredElement DeclaredElement { get; }

    /// <summary>Adds a node that refers to the element by its short name.</summary>
    public PsiReferenceNode AddReference(IDeclaredElement target) => Add(new PsiReferenceNode(GetPsiServices(), target));
  }
}
