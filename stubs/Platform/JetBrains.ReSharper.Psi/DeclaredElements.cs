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

  public interface ITypeMember : IDeclaredElement, IAttributesOwner
  {
  }

  public interface IParameter
  {
    string ShortName { get; }
  }

  public interface IMethod : ITypeMember
  {
    IList<IParameter> Parameters { get; }
  }

  public interface ITypeElement : IDeclaredElement
  {
    IClrTypeName GetClrName();
    IEnumerable<ITypeMember> GetMembers();
  }

  public interface IAttributeInstance
  {
    IClrTypeName GetClrName();
    AttributeValue PositionParameter(int index);
    AttributeValue NamedParameter(string name);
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
    public static readonly AttributeValue BAD_VALUE = new AttributeValue(null);

    public AttributeValue(ConstantValue constantValue)
    {
      ConstantValue = constantValue;
    }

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

    public IClrTypeName GetClrName() => myClrName;

    public AttributeValue PositionParameter(int index) =>
      index < myPositionParameters.Length ? new AttributeValue(new ConstantValue(myPositionParameters[index])) : AttributeValue.BAD_VALUE;

    public AttributeValue NamedParameter(string name) =>
      myNamedParameters.TryGetValue(name, out var value) ? new AttributeValue(new ConstantValue(value)) : AttributeValue.BAD_VALUE;
  }

  /// <summary>A method with the parameters and attribute instances given to it.</summary>
  public class PsiMethod : IMethod
  {
    private readonly List<IAttributeInstance> myAttributes;

    public PsiMethod(string shortName, IList<IParameter> parameters, params IAttributeInstance[] attributes)
    {
      ShortName = shortName;
      Parameters = parameters;
      myAttributes = attributes.ToList();
    }

    public string ShortName { get; }
    public IList<IParameter> Parameters { get; }

    public IList<IAttributeInstance> GetAttributeInstances(AttributesSource attributesSource) => myAttributes.ToList();

    public IList<IAttributeInstance> GetAttributeInstances(IClrTypeName attributeClrName, AttributesSource attributesSource) =>
      myAttributes.Where(a => a.GetClrName().FullName == attributeClrName.FullName).ToList();

    public override string ToString() => ShortName;
  }

  public class PsiParameter : IParameter
  {
    public PsiParameter(string shortName)
    {
      ShortName = shortName;
    }

    public string ShortName { get; }
  }

  /// <summary>A type with the members given to it.</summary>
  public class PsiTypeElement : ITypeElement
  {
    private readonly IClrTypeName myClrName;
    private readonly List<ITypeMember> myMembers;

    public PsiTypeElement(IClrTypeName clrName, params ITypeMember[] members)
    {
      myClrName = clrName;
      myMembers = members.ToList();
    }

    public string ShortName => myClrName.ShortName;
    public IClrTypeName GetClrName() => myClrName;
    public IEnumerable<ITypeMember> GetMembers() => myMembers;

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
    JetBrains.ReSharper.Psi.Caches.IPsiCaches Caches { get; }
  }

  /// <summary>The code model of a solution: the types added to it.</summary>
  public class PsiServices : IPsiServices, ISymbolScope
  {
    private readonly List<ITypeElement> myTypeElements = new List<ITypeElement>();

    public IPsiFiles Files { get; } = new PsiFiles();

    public ISymbolScope Symbols => this;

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

  public static class PsiServicesEx
  {
    /// <summary>The solution's PSI services component.</summary>
    public static IPsiServices GetPsiServices(this ISolution solution) => solution.GetComponent<IPsiServices>();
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

    /// <summary>Sets the universal context unless a context is set; here no context is kept.</summary>
    public static IDisposable GetExplicitUniversalContextIfNotSet() => new CompilationContextCookie();

    public void Dispose()
    {
    }
  }
}
