// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi): plain declared elements, types, modules, source files,
// files, declarations and resolved references that hold what they are given, from which a host (or an example) puts
// a solution's code model together.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  /// <summary>A declared element with the module, containing type, declarations, source files and attribute instances
  /// given to it; it is valid until <see cref="Valid"/> is cleared.</summary>
  public abstract class PsiDeclaredElement : IClrDeclaredElement, IAttributesOwner
  {
    private IPsiModule myModule;

    protected PsiDeclaredElement(string shortName)
    {
      ShortName = shortName;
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
    public IList<IDeclaration> GetDeclarations() => Declarations.ToList();
    public IList<IPsiSourceFile> GetSourceFiles() => SourceFiles.Count > 0 || ContainingType == null ? SourceFiles.ToList() : ContainingType.GetSourceFiles();
    public IList<IAttributeInstance> GetAttributeInstances(AttributesSource attributesSource) => Attributes.ToList();

    public IList<IAttributeInstance> GetAttributeInstances(IClrTypeName attributeClrName, AttributesSource attributesSource) =>
      Attributes.Where(a => a.GetClrName()?.FullName == attributeClrName.FullName).ToList();

    public override string ToString() => ShortName;
  }

  public class PsiClass : PsiTypeElement, IClass
  {
    public PsiClass(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }

    public bool IsAbstract { get; set; }
    public bool IsSealed { get; set; }
    public bool IsStatic { get; set; }
  }

  public class PsiInterface : JetBrains.ReSharper.Psi.ExtensionsAPI.Caches2.Interface
  {
    public PsiInterface(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }

  public class PsiStruct : PsiTypeElement, IStruct
  {
    public PsiStruct(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }

  public class PsiField : PsiDeclaredElement, IField
  {
    public PsiField(string shortName, IType type, bool isField = true) : base(shortName)
    {
      Type = type;
      IsField = isField;
    }

    public bool IsField { get; }
    public IType Type { get; }
  }

  public class PsiProperty : PsiDeclaredElement, IProperty
  {
    public PsiProperty(string shortName, IType type) : base(shortName)
    {
      Type = type;
    }

    public IType Type { get; }
  }

  public class PsiEvent : PsiDeclaredElement, IEvent
  {
    public PsiEvent(string shortName, IType type) : base(shortName)
    {
      Type = type;
    }

    public IType Type { get; }
  }

  public class PsiConstructor : PsiMethod, IConstructor
  {
    public PsiConstructor(params IParameter[] parameters) : base(".ctor", parameters)
    {
    }
  }

  /// <summary>A type element with type arguments; two are equal when both are.</summary>
  public sealed class DeclaredType : IDeclaredType
  {
    private readonly ITypeElement myTypeElement;

    public DeclaredType(ITypeElement typeElement, params IType[] typeArguments)
    {
      myTypeElement = typeElement;
      TypeArguments = typeArguments;
    }

    public IList<IType> TypeArguments { get; }
    public ITypeElement GetTypeElement() => myTypeElement;
    public bool IsValid() => myTypeElement == null || myTypeElement.IsValid();
    public void Accept(TypeVisitor visitor) => visitor.VisitDeclaredType(this);

    public override bool Equals(object obj) =>
      obj is DeclaredType other && Equals(myTypeElement, other.myTypeElement) && TypeArguments.SequenceEqual(other.TypeArguments);

    public override int GetHashCode() => myTypeElement?.GetHashCode() ?? 0;

    public override string ToString() =>
      myTypeElement?.ShortName + (TypeArguments.Count == 0 ? "" : "<" + string.Join(", ", TypeArguments) + ">");
  }

  public sealed class ArrayType : IArrayType
  {
    public ArrayType(IType elementType)
    {
      ElementType = elementType;
    }

    public IType ElementType { get; }
    public bool IsValid() => ElementType.IsValid();
    public void Accept(TypeVisitor visitor) => visitor.VisitArrayType(this);
    public override bool Equals(object obj) => obj is ArrayType other && Equals(ElementType, other.ElementType);
    public override int GetHashCode() => ElementType.GetHashCode() * 31;
    public override string ToString() => ElementType + "[]";
  }

  public class PsiNamespace : INamespace
  {
    private readonly PsiNamespace myParent;

    public PsiNamespace(string qualifiedName, PsiNamespace parent = null)
    {
      QualifiedName = qualifiedName;
      myParent = parent;
    }

    public string QualifiedName { get; }
    public string ShortName => QualifiedName.Substring(QualifiedName.LastIndexOf('.') + 1);
    public INamespace GetContainingNamespace() => myParent;
    public bool IsRootNamespace => QualifiedName.Length == 0;
    public bool IsValid() => true;
    public IList<IDeclaration> GetDeclarations() => new IDeclaration[0];
    public IList<IPsiSourceFile> GetSourceFiles() => new IPsiSourceFile[0];
    public override bool Equals(object obj) => obj is PsiNamespace other && other.QualifiedName == QualifiedName;
    public override int GetHashCode() => QualifiedName.GetHashCode();
    public override string ToString() => QualifiedName;
  }

  /// <summary>The module of a project (or an assembly).</summary>
  public class PsiModule : IPsiModule
  {
    public PsiModule(string name, IModule containingProjectModule)
    {
      Name = name;
      ContainingProjectModule = containingProjectModule;
    }

    public string Name { get; }
    public IModule ContainingProjectModule { get; }
    public override string ToString() => Name;
  }

  /// <summary>A source file of a project file, with its syntax tree.</summary>
  public class PsiSourceFile : IPsiSourceFile
  {
    private readonly IPsiServices myServices;

    public PsiSourceFile(IPsiServices services, IPsiModule module, IProjectFile projectFile, string name)
    {
      myServices = services;
      PsiModule = module;
      ProjectFile = projectFile;
      Name = name;
      PrimaryFile = new PsiFile(services);
    }

    public string Name { get; }
    public IPsiModule PsiModule { get; }
    public IProjectFile ProjectFile { get; }
    public PsiFile PrimaryFile { get; }
    public bool IsValid() => true;
    public IPsiServices GetPsiServices() => myServices;
    public override string ToString() => Name;
  }

  public static class PsiSourceFileEx
  {
    /// <summary>The project file the source file is made from, or null.</summary>
    public static IProjectFile ToProjectFile(this IPsiSourceFile sourceFile) => (sourceFile as PsiSourceFile)?.ProjectFile;

    public static IFile GetPrimaryPsiFile(this IPsiSourceFile sourceFile) => sourceFile.GetPsiServices().Files.GetPrimaryPsiFile(sourceFile);

    /// <summary>The source file of the project file in its solution's code model, or null.</summary>
    public static IPsiSourceFile ToSourceFile(this IProjectFile projectFile)
    {
      var solution = (projectFile as IProjectModelElement)?.GetSolution() as JetBrains.Application.Components.ComponentContainer;
      return (solution?.TryGetComponent<IPsiServices>() as PsiServices)?.GetSourceFile(projectFile);
    }
  }
}

namespace JetBrains.ReSharper.Psi.Tree
{
  /// <summary>A node of a plain syntax tree: its children, in order.</summary>
  public abstract class PsiTreeNode : ITreeNode
  {
    private readonly IPsiServices myServices;

    protected PsiTreeNode(IPsiServices services)
    {
      myServices = services;
    }

    public List<ITreeNode> ChildNodes { get; } = new List<ITreeNode>();

    /// <summary>The node this one was added to, or null.</summary>
    public PsiTreeNode Parent { get; private set; }
    public IPsiServices GetPsiServices() => myServices;
    public TreeTextRange GetTreeTextRange() => default(TreeTextRange);
    public IEnumerable<ITreeNode> Children() => ChildNodes.ToList();

    public T Add<T>(T child) where T : ITreeNode
    {
      ChildNodes.Add(child);
      if (child is PsiTreeNode node) node.Parent = this;
      return child;
    }
  }

  public class PsiFile : PsiTreeNode, IFile
  {
    public PsiFile(IPsiServices services) : base(services)
    {
    }

    public TreeTextRange Translate(DocumentRange documentRange) => default(TreeTextRange);
  }

  /// <summary>The declaration of an element; the element lists it among its declarations.</summary>
  public class PsiDeclarationNode : PsiTreeNode, IDeclaration
  {
    public PsiDeclarationNode(IPsiServices services, IDeclaredElement declaredElement) : base(services)
    {
      DeclaredElement = declaredElement;
      (declaredElement as PsiDeclaredElement)?.Declarations.Add(this);
    }

    public IDeclaredElement DeclaredElement { get; }

    /// <summary>Adds a node that refers to the element by its short name.</summary>
    public PsiReferenceNode AddReference(IDeclaredElement target) => Add(new PsiReferenceNode(GetPsiServices(), target));
  }

  /// <summary>A name in code that refers to a declared element.</summary>
  public class PsiReferenceNode : PsiTreeNode, IReferenceOwnerNode
  {
    private readonly IReference myReference;

    public PsiReferenceNode(IPsiServices services, IDeclaredElement target) : base(services)
    {
      myReference = new PsiReference(this, target);
    }

    public IList<IReference> GetReferences() => new[] {myReference};

    private sealed class PsiReference : IReference, IResolveResult
    {
      private readonly ITreeNode myNode;

      public PsiReference(ITreeNode node, IDeclaredElement target)
      {
        myNode = node;
        DeclaredElement = target;
      }

      public IDeclaredElement DeclaredElement { get; }
      public string GetName() => DeclaredElement?.ShortName;
      public IResolveResult Resolve() => this;
      public ITreeNode GetTreeNode() => myNode;

      /// <summary>The name's range in the (plain) document of the tree: valid, of the name's length.</summary>
      public DocumentRange GetDocumentRange() => new DocumentRange(NameDocument.Instance, new TextRange(0, GetName()?.Length ?? 0));
    }

    private sealed class NameDocument : IDocument
    {
      public static readonly NameDocument Instance = new NameDocument();
      public string Moniker => "code model";
      public int GetTextLength() => 0;
      public int GetLineStartOffset(JetBrains.Util.dataStructures.TypedIntrinsics.Int32<DocLine> line) => 0;
      public DocumentCoords GetCoordsByOffset(int offset) => default(DocumentCoords);
    }
  }
}

namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Caches2
{
  /// <summary>The code model's interfaces (the class behind <see cref="IInterface"/>).</summary>
  public abstract class Interface : PsiTypeElement, IInterface
  {
    protected Interface(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }
}
