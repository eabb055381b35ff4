// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi): plain classes, structs, properties, events, declared
// and array types, namespaces and resolved references that hold what they are given, from which a host (or an
// example) puts a solution's code model together (with PsiTypeElement, PsiMethod, PsiField, PsiConstructor,
// PsiSourceFile and the tree nodes).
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
  /// <summary>
  /// Plain holders for classes, structs, properties, events, declared and array types and
  /// namespaces, each keeping what its constructor or setters are given. Declared types compare by
  /// element and type arguments, array types by element type, and namespaces by qualified name. A
  /// reference node carries one reference that resolves at once to the element it was made with.
  /// </summary>
  public class PsiClass : PsiTypeElement, IModifiersOwner
  {
    public PsiClass(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }

    public bool IsAbstract { get; set; }
    public bool IsSealed { get; set; }
    public bool IsStatic { get; set; }
  }

  public class PsiStruct : PsiTypeElement, IStruct
  {
    public PsiStruct(IClrTypeName clrName, params ITypeMember[] members) : base(clrName, members)
    {
    }
  }

  public class PsiProperty : PsiTypeMemberBase, IProperty
  {
    public PsiProperty(string shortName, IType type) : base(shortName, new IAttributeInstance[0])
    {
      Type = type;
    }

    public IType Type { get; }
  }

  public class PsiEvent : PsiTypeMemberBase, IEvent
  {
    public PsiEvent(string shortName, IType type) : base(shortName, new IAttributeInstance[0])
    {
      Type = type;
    }

    public IType Type { get; }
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
    public string GetPresentableName() => ToString();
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
    public string GetPresentableName() => ToString();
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

}

namespace JetBrains.ReSharper.Psi.Tree
{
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
      public DocumentRange GetDocumentRange() => new DocumentRange(NameDocument.Instance, new JetBrains.Util.TextRange(0, GetName()?.Length ?? 0));
    }

    private sealed class NameDocument : IDocument
    {
      public static readonly NameDocument Instance = new NameDocument();
      public string Moniker => "code model";
      public int GetTextLength() => 0;
      public JetBrains.Text.IBuffer Buffer { get; } = new JetBrains.Text.StringBuffer("");
      public int LastModificationStamp => 0;
      public int GetLineStartOffset(JetBrains.Util.dataStructures.TypedIntrinsics.Int32<DocLine> line) => 0;
      public DocumentCoords GetCoordsByOffset(int offset) => default(DocumentCoords);
      public string GetText() => "";

      /// <summary>The names are not edited here.</summary>
      public void ReplaceText(JetBrains.Util.TextRange range, string text)
      {
      }

      public event System.EventHandler<DocumentChangeEventArgs> DocumentChanged
      {
        add { }
        remove { }
      }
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
