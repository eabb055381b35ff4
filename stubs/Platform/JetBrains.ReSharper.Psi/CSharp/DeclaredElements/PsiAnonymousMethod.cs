// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.CSharp.DeclaredElements.IAnonymousMethod). Plain: a lambda with the parameters and result given to it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi.CSharp.DeclaredElements
{
  public class PsiAnonymousMethod : PsiDeclaredElementBase, IAnonymousMethod
  {
    public PsiAnonymousMethod(IList<IParameter> parameters, IType returnType) : base("lambda")
    {
      Parameters = parameters;
      ReturnType = returnType;
    }

    public IList<IParameter> Parameters { get; }
    public IType ReturnType { get; }
  }
}
