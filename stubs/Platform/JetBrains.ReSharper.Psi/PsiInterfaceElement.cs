// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IInterface). Plain: an interface with the members given to it.
using JetBrains.Metadata.Reader.API;

namespace JetBrains.ReSharper.Psi
{
  public class PsiInterfaceElement : JetBrains.ReSharper.Psi.ExtensionsAPI.Caches2.Interface
  {
    public PsiInterfaceElement(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }
}
