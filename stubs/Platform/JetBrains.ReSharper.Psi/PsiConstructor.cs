// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IConstructor). Plain: a constructor with the parameters given to it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi
{
  public class PsiConstructor : PsiTypeMemberBase, IConstructor
  {
    private readonly bool myHasThisInitializer;

    public PsiConstructor(bool isStatic, IList<IParameter> parameters, bool hasThisInitializer = false)
      : base(isStatic ? ".cctor" : ".ctor", new IAttributeInstance[0])
    {
      IsStatic = isStatic;
      Parameters = parameters;
      myHasThisInitializer = hasThisInitializer;
    }

    /// <summary>An instance constructor of the parameters.</summary>
    public PsiConstructor(params IParameter[] parameters) : this(false, parameters)
    {
    }

    public bool IsStatic { get; }
    public IList<IParameter> Parameters { get; }
    public IType ReturnType => PredefinedType.VoidType;
    public bool HasThisInitializer() => myHasThisInitializer;
  }
}
