// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi type members): a member with the attribute instances given
// to it; the type made with it contains it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Psi
{
  public abstract class PsiTypeMemberBase : PsiDeclaredElementBase, ITypeMember
  {
    protected PsiTypeMemberBase(string shortName, IEnumerable<IAttributeInstance> attributes) : base(shortName, attributes)
    {
    }
  }
}
