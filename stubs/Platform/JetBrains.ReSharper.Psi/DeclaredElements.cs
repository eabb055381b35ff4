// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi: declared elements, attributes, constant values, the
// PSI services of a solution, and their symbol scope). Plain: the code model holds the type elements, members and
// attribute instances it is given; nothing is read from source.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Files;

namespace JetBrains.ReSharper.Psi
{
  public interface IDeclaredElement
  {
    string ShortName { get; }
    bool IsValid();

    /// <summary>The syntax nodes that declare the element.</summary>
    IList<Tree.IDeclaration> GetDeclarations();

    IList<IPsiSourceFile> GetSourceFiles();
  }

  public enum AttributesSource
  {
    Self,
    All
  }

  public interface IAttributesOwner
  {
    IList<IAttributeInstance> GetAttributeInstances(AttributesSource attributesSource);
    IList<IAttributeInstance> GetAttributeInstances(IClrTypeName attributeClrName, AttributesSource attributesSource);
  }

  public interface ITypeMember : IClrDeclaredElement, IAttributesOwner
  {
  }

  public interface IParameter
  {
    string ShortName { get; }
    IType Type { get; }
    ParameterKind Kind { get; }
  }

  public interface IMethod : IFunction
  {
    IList<IParameter> Parameters { get; }
  }

  public interface ITypeElement : IClrDeclaredElement, IAttributesOwner
  {
    IClrTypeName GetClrName();
    IEnumerable<ITypeMember> GetMembers();
    IEnumerable<IConstructor> Constructors { get; }

    /// <summary>The base class and the interfaces the type names itself.</summary>
    IList<IDeclaredType> GetSuperTypes();
    INamespace GetContainingNamespace();
  }

  public interface IAttributeInstance
  {
    IClrTypeName GetClrName();
    AttributeValue PositionParameter(int index);
    AttributeValue NamedParameter(string name);
    IDeclaredType GetAttributeType();
    IEnumerable<AttributeValue> PositionParameters();
    IEnumerable<JetBrains.Util.Pair<string, AttributeValue>> NamedParameters();
  }

  public class ConstantValue
  {
    public ConstantValue(object value)
    {
      Value = value;
    }

    public object Value { get; }

    public bool IsString() => Value is string;

    public override string ToString() => Value?.ToString() ?? "null";
  }

  public class AttributeValue
  {
    /// <summary>The value of an argument that is not there.</summary>
    public static readonly AttributeValue BAD_VALUE = new AttributeValue((ConstantValue) null);

    public AttributeValue(ConstantValue constantValue)
    {
      ConstantValue = constantValue;
    }

    /// <summary>A typeof argument.</summary>
    public AttributeValue(IType typeValue)
    {
      TypeValue = typeValue;
    }

    /// <summary>An array argument of the array type.</summary>
    public AttributeValue(IArrayType arrayType)
    {
      ArrayType = arrayType;
    }

    public bool IsType => TypeValue != null;
    public IType TypeValue { get; }
    public bool IsArray => ArrayType != null;
    public IArrayType ArrayType { get; }

    public bool IsConstant => ConstantValue != null;
    public ConstantValue ConstantValue { get; }
  }

  /// <summary>An attribute instance with the constant arguments given to it.</summary>
  public class AttributeInstance : IAttributeInstance
  {
    private readonly IClrTypeName myClrName;
    private readonly object[] myPositionParameters;
    private readonly IDictionary<string, object> myNamedParameters;

    public AttributeInstance(IClrTypeName clrName, object[] positionParameters, IDictionary<string, object> namedParameters = null)
    {
      myClrName = clrName;
      myPositionParameters = positionParameters;
      myNamedParameters = namedParameters ?? new Dictionary<string, object>();
    }

    /// <summary>An instance of the attribute type; an argument that is an <see cref="AttributeValue"/> is taken as
    /// it is, any other as a constant.</summary>
    public AttributeInstance(IDeclaredType attributeType, object[] positionParameters, IDictionary<string, object> namedParameters = null)
      : this(attributeType.GetTypeElement()?.GetClrName(), positionParameters, namedParameters)
    {
      AttributeType = attributeType;
    }

    public IDeclaredType AttributeType { get; }
    public IClrTypeName GetClrName() => myClrName;
    public IDeclaredType GetAttributeType() => AttributeType;
    public IEnumerable<AttributeValue> PositionParameters() => myPositionParameters.Select(ToValue).ToList();

    public IEnumerable<JetBrains.Util.Pair<string, AttributeValue>> NamedParameters() =>
      myNamedParameters.Select(pair => new JetBrains.Util.Pair<string, AttributeValue>(pair.Key, ToValue(pair.Value))).ToList();

    private static AttributeValue ToValue(object value) => value as AttributeValue ?? new AttributeValue(new ConstantValue(value));

    public AttributeValue PositionParameter(int index) =>
      index < myPositionParameters.Length ? ToValue(myPositionParameters[index]) : AttributeValue.BAD_VALUE;

    public AttributeValue NamedParameter(string name) =>
      myNamedParameters.TryGetValue(name, out var value) ? ToValue(value) : AttributeValue.BAD_VALUE;
  }

  /// <summary>A method with the parameters and attribute instances given to it.</summary>
  public class PsiMethod : PsiTypeMemberBase, IMethod, ITypeParametersOwner
  {
    public PsiMethod(string shortName, IList<IParameter> parameters, params IAttributeInstance[] attributes) : base(shortName, attributes)
    {
      Parameters = parameters;
    }

    public IList<IParameter> Parameters { get; }
    public IType ReturnType { get; set; } = PredefinedType.VoidType;
    public IList<string> TypeParameters { get; set; } = new string[0];

    /// <summary>The interface of an explicit implementation, or null.</summary>
    public IType ExplicitlyImplementedInterface { get; set; }
  }

  public class PsiParameter : IParameter
  {
    public PsiParameter(string shortName, IType type = null)
    {
      ShortName = shortName;
      Type = type;
    }

    public PsiParameter(string shortName, IType type, ParameterKind kind = ParameterKind.VALUE) : this(shortName)
    {
      Type = type;
      Kind = kind;
    }

    public string ShortName { get; }
    public IType Type { get; }
    public ParameterKind Kind { get; }
  }

  /// <summary>A type with the members, base types and attribute instances given to it.</summary>
  public class PsiTypeElement : PsiDeclaredElementBase, ITypeElement, ITypeParametersOwner
  {
    private readonly IClrTypeName myClrName;
    private readonly List<ITypeMember> myMembers = new List<ITypeMember>();

    public PsiTypeElement(IClrTypeName clrName, params ITypeMember[] members) : base(clrName.ShortName)
    {
      myClrName = clrName;
      foreach (var member in members) AddMember(member);
    }

    public List<IDeclaredType> SuperTypes { get; } = new List<IDeclaredType>();
    public INamespace Namespace { get; set; }
    public IClrTypeName GetClrName() => myClrName;
    public IEnumerable<ITypeMember> GetMembers() => myMembers;
    public IEnumerable<IConstructor> Constructors => myMembers.OfType<IConstructor>();
    public IList<string> TypeParameters { get; set; } = new string[0];
    public IList<IDeclaredType> GetSuperTypes() => SuperTypes.ToList();
    public INamespace GetContainingNamespace() => Namespace;

    public T AddMember<T>(T member) where T : ITypeMember
    {
      myMembers.Add(member);
      if (member is PsiDeclaredElementBase element) element.ContainingType = this;
      return member;
    }

    public override string ToString() => myClrName.FullName;
  }

  /// <summary>The types of the solution by CLR name.</summary>
  public interface ISymbolScope
  {
    ITypeElement GetTypeElementByCLRName(string clrName);
    IEnumerable<ITypeElement> GetAllTypeElements();
  }

  public interface IPsiServices
  {
    IPsiFiles Files { get; }
    ISymbolScope Symbols { get; }
    JetBrains.ReSharper.Psi.Search.IFinder AsyncFinder { get; }
    JetBrains.ReSharper.Psi.Search.IFinder Finder { get; }
    JetBrains.ReSharper.Psi.Search.SearchDomainFactory SearchDomainFactory { get; }
    JetBrains.Application.Threading.IShellLocks Locks { get; }
    JetBrains.ReSharper.Psi.Caches.IPsiCaches Caches { get; }
  }

  /// <summary>The code model of a solution: the types added to it.</summary>
  public class PsiServices : IPsiServices, ISymbolScope
  {
    private readonly List<ITypeElement> myTypeElements = new List<ITypeElement>();

    private readonly List<PsiSourceFile> mySourceFiles = new List<PsiSourceFile>();

    public IPsiFiles Files { get; } = new PsiFiles();

    public ISymbolScope Symbols => this;
    public PsiServices()
    {
      Finder = new JetBrains.ReSharper.Psi.Search.Finder(this);
    }

    public JetBrains.ReSharper.Psi.Search.IFinder AsyncFinder => Finder;
    public JetBrains.ReSharper.Psi.Search.IFinder Finder { get; }
    public JetBrains.ReSharper.Psi.Search.SearchDomainFactory SearchDomainFactory => JetBrains.ReSharper.Psi.Search.SearchDomainFactory.Instance;

    /// <summary>The solution of the code model, when the host set it.</summary>
    public ISolution Solution { get; set; }

    public JetBrains.Application.Threading.IShellLocks Locks => Solution?.Locks ?? JetBrains.ReSharper.Resources.Shell.Shell.Instance.Locks;

    public PsiSourceFile AddSourceFile(PsiSourceFile sourceFile)
    {
      lock (mySourceFiles) mySourceFiles.Add(sourceFile);
      return sourceFile;
    }

    /// <summary>The source file whose syntax tree is the file, or null.</summary>
    public IPsiSourceFile FindSourceFileOf(JetBrains.ReSharper.Psi.Tree.IFile file)
    {
      if (file == null) return null;
      lock (mySourceFiles) return mySourceFiles.FirstOrDefault(sourceFile => ReferenceEquals(Files.GetPrimaryPsiFile(sourceFile), file));
    }

    /// <summary>The source file of the project file, or null.</summary>
    public IPsiSourceFile GetSourceFile(IProjectFile projectFile)
    {
      lock (mySourceFiles) return mySourceFiles.FirstOrDefault(file => file.ProjectFile == projectFile);
    }

    public JetBrains.ReSharper.Psi.Caches.IPsiCaches Caches { get; } = new JetBrains.ReSharper.Psi.Caches.PsiCaches();

    public void AddTypeElement(ITypeElement typeElement)
    {
      lock (myTypeElements) myTypeElements.Add(typeElement);
    }

    public ITypeElement GetTypeElementByCLRName(string clrName)
    {
      lock (myTypeElements) return myTypeElements.FirstOrDefault(t => t.GetClrName().FullName == clrName);
    }

    public IEnumerable<ITypeElement> GetAllTypeElements()
    {
      lock (myTypeElements) return myTypeElements.ToArray();
    }
  }

  /// <summary>Which libraries a symbol scope includes.</summary>
  public enum LibrarySymbolScope
  {
    NONE,
    REFERENCED,
    FULL
  }

  public static class SymbolScopeEx
  {
    /// <summary>The scope with the libraries; the stand-in's code model has one scope.</summary>
    public static ISymbolScope GetSymbolScope(this ISymbolScope symbols, LibrarySymbolScope libraries, bool caseSensitive) => symbols;

    /// <summary>The types (and their members) of the short name.</summary>
    public static IList<IClrDeclaredElement> GetElementsByShortName(this ISymbolScope symbols, string shortName)
    {
      var result = new List<IClrDeclaredElement>();
      foreach (var type in symbols.GetAllTypeElements())
      {
        if (type.ShortName == shortName) result.Add(type);
        result.AddRange(type.GetMembers().Where(member => member.ShortName == shortName));
      }
      return result;
    }
  }

  public static class PsiServicesEx
  {
    /// <summary>The solution's PSI services component.</summary>
    public static IPsiServices GetPsiServices(this ISolution solution) => solution.GetComponent<IPsiServices>();

    /// <summary>A component of the code model's solution, else of the shell.</summary>
    public static T GetComponent<T>(this IPsiServices services) where T : class =>
      ((services as PsiServices)?.Solution as JetBrains.Application.Components.ComponentContainer)?.TryGetComponent<T>() ??
      JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<T>();
  }

  /// <summary>Marks a component shared by the solutions of the process.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class PsiSharedComponentAttribute : Attribute
  {
  }

  /// <summary>Sets the module context references are resolved in, while it is held. Plain: nothing here resolves
  /// references.</summary>
  public sealed class CompilationContextCookie : IDisposable
  {
    public static IDisposable GetOrCreate<TContext>(TContext context) => new CompilationContextCookie();

    /// <summary>Sets the context that resolves in every module, unless one is set.</summary>
    public static IDisposable GetExplicitUniversalContextIfNotSet() => new CompilationContextCookie();

    /// <summary>The context set now: here always the universal one.</summary>
    public static JetBrains.Metadata.Reader.API.IModuleReferenceResolveContext GetContext() =>
      JetBrains.Metadata.Reader.API.UniversalModuleReferenceContext.Instance;

    public void Dispose()
    {
    }
  }
}
