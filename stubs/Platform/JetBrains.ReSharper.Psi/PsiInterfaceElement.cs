// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IInterface). Plain: an interface with the members given to it.
using JetBrains.Metadata.Reader.API;

namespace JetBrains.ReSharper.Psi
{
  public class PsiInterfaceElement : PsiTypeElement, IInterface
  {
    public PsiInterfaceElement(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }
}
