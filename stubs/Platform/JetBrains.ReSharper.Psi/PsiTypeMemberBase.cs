// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi type members): a member with the attribute instances given to it; the type made with it contains it.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.ReSharper.Psi
{
  public abstract class PsiTypeMemberBase : PsiDeclaredElementBase, ITypeMember
  {
    private readonly List<IAttributeInstance> myAttributes;

    protected PsiTypeMemberBase(string shortName, IEnumerable<IAttributeInstance> attributes) : base(shortName)
    {
      myAttributes = attributes.ToList();
    }

    internal ITypeElement ContainingType { get; set; }

    public ITypeElement GetContainingType() => ContainingType;

    public IList<IAttributeInstance> GetAttributeInstances(AttributesSource attributesSource) => myAttributes.ToList();

    public IList<IAttributeInstance> GetAttributeInstances(IClrTypeName attributeClrName, AttributesSource attributesSource) =>
      myAttributes.Where(a => a.GetClrName().FullName == attributeClrName.FullName).ToList();
  }
}
