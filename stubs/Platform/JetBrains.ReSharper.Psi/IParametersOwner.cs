// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IParametersOwner): a declared element with parameters and a result.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi
{
  public interface IParametersOwner : IDeclaredElement
  {
    IList<IParameter> Parameters { get; }
    IType ReturnType { get; }
  }
}
