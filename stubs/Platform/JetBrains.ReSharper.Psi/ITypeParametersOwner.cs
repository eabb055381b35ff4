// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.ITypeParametersOwner). Plain: type parameters by name.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi
{
  public interface ITypeParametersOwner
  {
    IList<string> TypeParameters { get; }
  }
}
