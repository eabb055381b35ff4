// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi and its Resolve, Util, Impl namespaces): CLR declared
// elements with their module and containing type; types (declared, array) and type visitors; properties, events,
// accessors; classes, structs and modifiers; namespaces; references in declarations' bodies; the element comparers. Plain: a code model holds
// the elements, files and references given to it, each reference already resolved; nothing is parsed.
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
  public interface IClrDeclaredElement : IDeclaredElement
  {
    IPsiModule Module { get; }
    ITypeElement GetContainingType();
  }

  public interface INamespace : IDeclaredElement
  {
    string QualifiedName { get; }
    bool IsRootNamespace { get; }
    INamespace GetContainingNamespace();
  }

  /// <summary>An element read from a compiled assembly rather than from source.</summary>
  public interface ICompiledElement : IClrDeclaredElement
  {
  }

  public interface IModifiersOwner
  {
    bool IsAbstract { get; }
    bool IsSealed { get; }
    bool IsStatic { get; }
  }

  public interface IStruct : ITypeElement { }
  public interface ITypeParameter : ITypeElement { }

  public interface IProperty : ITypeMember
  {
    IType Type { get; }
  }

  public interface IEvent : ITypeMember
  {
    IType Type { get; }
  }

  /// <summary>A property's or event's accessor.</summary>
  public interface IAccessor : IMethod { }

  /// <summary>An element with the substitution of its type parameters (none here).</summary>
  public class DeclaredElementInstance
  {
    public DeclaredElementInstance(IDeclaredElement element)
    {
      Element = element;
    }

    public IDeclaredElement Element { get; }
  }

  public interface IDeclaredType : IType
  {
    ITypeElement GetTypeElement();
    IList<IType> TypeArguments { get; }
  }

  public interface IArrayType : IType
  {
    IType ElementType { get; }
  }

  public abstract class TypeVisitor
  {
    public virtual void VisitDeclaredType(IDeclaredType declaredType)
    {
      foreach (var argument in declaredType.TypeArguments) argument.Accept(this);
    }

    public virtual void VisitArrayType(IArrayType arrayType) => arrayType.ElementType.Accept(this);
  }

  /// <summary>Visits a type with its type arguments and element types, handing each declared type to the delegate.</summary>
  public class DelegatingTypeVisitor : TypeVisitor
  {
    public Action<IDeclaredType> ProcessDeclaredType { get; set; }

    public override void VisitDeclaredType(IDeclaredType declaredType)
    {
      ProcessDeclaredType?.Invoke(declaredType);
      base.VisitDeclaredType(declaredType);
    }
  }

  public static class PsiCodeModelEx
  {
    /// <summary>The type of a field, property or event, the return type of a method; null for anything else.</summary>
    public static IType Type(this IDeclaredElement element)
    {
      switch (element)
      {
        case IField field: return field.Type;
        case IProperty property: return property.Type;
        case IEvent @event: return @event.Type;
        case IMethod method: return method.ReturnType;
        default: return null;
      }
    }

    public static bool IsVoid(this IType type) =>
      type is IDeclaredType declared ? declared.GetTypeElement()?.GetClrName().FullName == "System.Void" : type?.GetPresentableName() == "System.Void";

    /// <summary>The innermost element type of an array, the type itself otherwise.</summary>
    public static IDeclaredType GetScalarType(this IType type)
    {
      while (type is IArrayType array) type = array.ElementType;
      return type as IDeclaredType;
    }

    public static bool IsObjectClass(this ITypeElement typeElement) => typeElement.GetClrName().FullName == "System.Object";

    public static IPsiSourceFile GetSingleOrDefaultSourceFile(this IDeclaredElement element)
    {
      var files = element.GetSourceFiles();
      return files.Count == 1 ? files[0] : null;
    }

    public static void AssertIsValid(this IDeclaredElement element)
    {
      if (!element.IsValid()) throw new InvalidOperationException(element.ShortName + " is not valid");
    }

    public static IList<IAttributeInstance> GetAttributeInstances(this IAttributesOwner owner, bool inherit) =>
      owner.GetAttributeInstances(inherit ? AttributesSource.All : AttributesSource.Self);

    public static bool HasAttributeInstance(this IAttributesOwner owner, IClrTypeName clrName, bool inherit) =>
      owner.GetAttributeInstances(clrName, inherit ? AttributesSource.All : AttributesSource.Self).Count > 0;

    /// <summary>The code model the element is in.</summary>
    public static IPsiServices GetPsiServices(this IDeclaredElement element) => element.GetSolution()?.GetPsiServices();

    /// <summary>Where to search for the element's usages: its solution.</summary>
    public static JetBrains.ReSharper.Psi.Search.ISearchDomain GetSearchDomain(this IDeclaredElement element) =>
      JetBrains.ReSharper.Psi.Search.SearchDomainFactory.Instance.CreateSearchDomain(element.GetSolution(), false);

    /// <summary>The element's XML documentation; the stand-in's elements have none.</summary>
    public static System.Xml.XmlNode GetXMLDoc(this IDeclaredElement element, bool inherit) => null;

    /// <summary>The declarations to navigate to: the element's declarations.</summary>
    public static IList<IDeclaration> GetNavigationDeclarations(this IDeclaredElement element) => element.GetDeclarations();

    public static ISolution GetSolution(this IDeclaredElement element) =>
      ((element as IClrDeclaredElement)?.Module?.ContainingProjectModule ?? (element as IClrDeclaredElement)?.GetContainingType()?.Module?.ContainingProjectModule)?.GetSolution();
  }

  public static class TypeElementUtil
  {
    /// <summary>Every base type of the type, at any depth, each once; the type's own are first.</summary>
    public static IList<IDeclaredType> GetAllSuperTypes(ITypeElement typeElement)
    {
      var result = new List<IDeclaredType>();
      var seen = new HashSet<ITypeElement> {typeElement};
      var pending = new Queue<IDeclaredType>(typeElement.GetSuperTypes());
      while (pending.Count > 0)
      {
        var superType = pending.Dequeue();
        var element = superType.GetTypeElement();
        if (element != null && !seen.Add(element)) continue;
        result.Add(superType);
        if (element != null)
          foreach (var next in element.GetSuperTypes()) pending.Enqueue(next);
      }
      return result;
    }
  }

  public sealed class DeclaredElementEqualityComparer : IEqualityComparer<IDeclaredElement>, IEqualityComparer<ITypeElement>, IEqualityComparer<ITypeMember>
  {
    public static readonly DeclaredElementEqualityComparer ElementComparer = new DeclaredElementEqualityComparer();
    public static readonly DeclaredElementEqualityComparer TypeElementComparer = ElementComparer;
    public static readonly DeclaredElementEqualityComparer MemberComparer = ElementComparer;

    public bool Equals(IDeclaredElement x, IDeclaredElement y) => Equals((object) x, y);
    public bool Equals(ITypeElement x, ITypeElement y) => Equals((object) x, y);
    public int GetHashCode(IDeclaredElement obj) => obj?.GetHashCode() ?? 0;
    public int GetHashCode(ITypeElement obj) => obj?.GetHashCode() ?? 0;
    public bool Equals(ITypeMember x, ITypeMember y) => Equals((object) x, y);
    public int GetHashCode(ITypeMember obj) => obj?.GetHashCode() ?? 0;
    private new static bool Equals(object x, object y) => object.Equals(x, y);
  }

  /// <summary>Keeps the element while it is valid (the envoy of a declared element).</summary>
  public interface IDeclaredElementEnvoy
  {
    IDeclaredElement GetValidDeclaredElement();
  }

  public class DeclaredElementEnvoy<T> : IDeclaredElementEnvoy where T : class, IDeclaredElement
  {
    private readonly T myElement;

    public DeclaredElementEnvoy(T element, object substitution)
    {
      myElement = element;
    }

    public DeclaredElementEnvoy(T element) : this(element, null)
    {
    }

    public T GetValidDeclaredElement() => myElement != null && myElement.IsValid() ? myElement : null;
    IDeclaredElement IDeclaredElementEnvoy.GetValidDeclaredElement() => GetValidDeclaredElement();

    /// <summary>Envoys of the same element are equal.</summary>
    public override bool Equals(object obj) => obj is DeclaredElementEnvoy<T> other && Equals(other.myElement, myElement);
    public override int GetHashCode() => myElement?.GetHashCode() ?? 0;
  }
}

namespace JetBrains.ReSharper.Psi.Resolve
{
  public interface IResolveResult
  {
    IDeclaredElement DeclaredElement { get; }
  }

  /// <summary>A name in code that refers to a declared element.</summary>
  public interface IReference
  {
    string GetName();
    IResolveResult Resolve();
    DocumentRange GetDocumentRange();
    ITreeNode GetTreeNode();
  }

  /// <summary>A reference in a documentation comment.</summary>
  public interface IDocCommentReference : IReference
  {
  }

  /// <summary>A tree node that carries references.</summary>
  public interface IReferenceOwnerNode : ITreeNode
  {
    IList<IReference> GetReferences();
  }

  /// <summary>Hands the references of a subtree, node by node, to the delegate.</summary>
  public class RecursiveReferenceProcessor
  {
    private readonly Action<IReference> myProcess;

    public RecursiveReferenceProcessor(Action<IReference> process)
    {
      myProcess = process;
    }

    public void Process(ITreeNode node)
    {
      if (node is IReferenceOwnerNode owner)
        foreach (var reference in owner.GetReferences()) myProcess(reference);
      foreach (var child in node.Children()) Process(child);
    }
  }

  /// <summary>Resolves the references of a file's signatures; here references are resolved when made.</summary>
  public class AllNonQualifiedSignatureReferencesResolver
  {
    public void Process(ITreeNode node)
    {
    }
  }
}

namespace JetBrains.ReSharper.Psi
{
  using JetBrains.ProjectModel;
  using JetBrains.ReSharper.Psi.Tree;

  public static class SourceFileEx
  {
    /// <summary>The solution of the file's project, else of its code model.</summary>
    public static ISolution GetSolution(this IPsiSourceFile sourceFile) =>
      ((sourceFile as PsiSourceFile)?.ProjectFile as IProjectModelElement)?.GetSolution() ?? (sourceFile?.GetPsiServices() as PsiServices)?.Solution;
  }

  public static class DeclarationEx
  {
    /// <summary>The project file the declaration is in, when its syntax tree is a source file's.</summary>
    public static ProjectModelElementEnvoy GetProjectModelElementEnvoy(this IDeclaration declaration)
    {
      var file = declaration.GetSourceFile();
      return file == null ? null : new ProjectModelElementEnvoy((file as PsiSourceFile)?.ProjectFile as IProjectModelElement);
    }
  }
}
