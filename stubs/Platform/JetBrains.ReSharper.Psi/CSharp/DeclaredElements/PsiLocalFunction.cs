// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.CSharp.DeclaredElements.ILocalFunction). Plain.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi.CSharp.DeclaredElements
{
  public class PsiLocalFunction : PsiDeclaredElementBase, ILocalFunction
  {
    public PsiLocalFunction(string shortName, IList<IParameter> parameters, IType returnType) : base(shortName)
    {
      Parameters = parameters;
      ReturnType = returnType;
    }

    public IList<IParameter> Parameters { get; }
    public IType ReturnType { get; }
    public IList<string> TypeParameters { get; set; } = new string[0];
  }
}
