// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi declared elements): the base of the stand-in's elements,
// with the module, containing type, declarations, source files and attribute instances given to them; an element is
// valid until Valid is cleared.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Reader.API;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  public abstract class PsiDeclaredElementBase : IClrDeclaredElement, IAttributesOwner
  {
    private IPsiModule myModule;

    protected PsiDeclaredElementBase(string shortName, IEnumerable<IAttributeInstance> attributes = null)
    {
      ShortName = shortName;
      if (attributes != null) Attributes.AddRange(attributes);
    }

    public string ShortName { get; }
    public bool Valid { get; set; } = true;
    public ITypeElement ContainingType { get; set; }
    public List<IDeclaration> Declarations { get; } = new List<IDeclaration>();
    public List<IPsiSourceFile> SourceFiles { get; } = new List<IPsiSourceFile>();
    public List<IAttributeInstance> Attributes { get; } = new List<IAttributeInstance>();

    /// <summary>The module given, or the containing type's.</summary>
    public IPsiModule Module
    {
      get => myModule ?? ContainingType?.Module;
      set => myModule = value;
    }

    public bool IsValid() => Valid;
    public ITypeElement GetContainingType() => ContainingType;
    public IList<IDeclaration> GetDeclarations() => Declarations.ToArray();
    public IList<IPsiSourceFile> GetSourceFiles() => SourceFiles.Count > 0 || ContainingType == null ? SourceFiles.ToList() : ContainingType.GetSourceFiles();
    public IList<IAttributeInstance> GetAttributeInstances(AttributesSource attributesSource) => Attributes.ToList();

    public IList<IAttributeInstance> GetAttributeInstances(IClrTypeName attributeClrName, AttributesSource attributesSource) =>
      Attributes.Where(a => a.GetClrName()?.FullName == attributeClrName.FullName).ToList();

    internal void AddDeclaration(IDeclaration declaration) => Declarations.Add(declaration);

    public override string ToString() => ShortName;
  }
}
