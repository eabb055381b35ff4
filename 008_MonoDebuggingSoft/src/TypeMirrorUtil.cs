using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using Mono.Debugger.Soft;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Type mirrors and metadata types, one into the other: a mirror's metadata type is read from its module's metadata
  /// (the session's metadata storage); a metadata type's mirror is found in the debuggee by its reflection name.
  /// </summary>
  public static class TypeMirrorUtil
  {
    /// <summary>Same type, same instantiation.</summary>
    [NotNull] public static readonly IEqualityComparer<TypeMirror> EqualityComparer = MirrorEqualityComparer<TypeMirror>.Instance;

    /// <summary>Same generic definition: List&lt;int&gt; equals List&lt;string&gt;.</summary>
    [NotNull] public static readonly IEqualityComparer<TypeMirror> OnlyDefinitionEqualityComparer = new DefinitionEqualityComparer();

    /// <summary>The loaded types defined in a source file, in all domains.</summary>
    [NotNull, ItemNotNull]
    public static IEnumerable<TypeMirror> GetTypes([NotNull] SoftDebuggerAppDomainsManager appDomainsManager, ShortName sourceFile)
    {
      var vm = appDomainsManager.Session.VirtualMachine;
      if (vm == null)
        return EmptyTypes;
      return vm.ForceGetTypesForSourceFile(sourceFile);
    }

    /// <summary>The full name of the type's generic definition ("System.Collections.Generic.List`1"), else its full name.</summary>
    [NotNull]
    public static string GetTypeDefinitionFqn([NotNull] this TypeMirror type)
    {
      var fullName = type.FullName ?? type.Name;
      if (!type.IsGenericType || type.IsArray)
        return fullName;
      var bracket = fullName.IndexOf('[');
      return bracket < 0 ? fullName : fullName.Substring(0, bracket);
    }

    /// <summary>
    /// A type parameter (T of List&lt;T&gt; or of a method): the wire client has no flag for it, so it is a type without
    /// namespace, element type or arguments whose name its own assembly does not define.
    /// </summary>
    public static bool IsGenericParameter([NotNull] TypeMirror type)
    {
      if (type.IsGenericType || type.HasElementType || type.IsNested || !string.IsNullOrEmpty(type.Namespace))
        return false;
      return type.Assembly.GetType(type.FullName ?? type.Name, false) == null;
    }

    /// <summary>
    /// The type with its type parameters replaced as the map says (by parameter name): T[] with T = int gives int[],
    /// Dictionary&lt;TKey, int&gt; with TKey = string gives Dictionary&lt;string, int&gt;.
    /// </summary>
    [NotNull]
    public static TypeMirror SubstituteTypeParameters([NotNull] TypeMirror type, [NotNull] IDictionary<string, TypeMirror> instantiation)
    {
      if (IsGenericParameter(type))
        return instantiation.TryGetValue(type.Name, out var actual) ? actual : type;
      if (!type.HasElementType && !type.IsGenericType)
        return type;

      var name = GetReflectionName(type, x => IsGenericParameter(x) && instantiation.TryGetValue(x.Name, out var argument) ? argument : x);
      return FindType(type.VirtualMachine, name, type.Assembly.Domain) ?? type;
    }

    /// <summary>The type, its base types and all the interfaces they implement, each once.</summary>
    [NotNull, ItemNotNull]
    public static IEnumerable<TypeMirror> GetAllBaseTypesAndInterfacesRecursively([NotNull] this TypeMirror type, bool includeSelf)
    {
      var result = new List<TypeMirror>();
      var seen = new HashSet<long>();
      var queue = new Queue<TypeMirror>();
      if (includeSelf)
        queue.Enqueue(type);
      else
        EnqueueBases(type, queue);
      while (queue.Count > 0)
      {
        var current = queue.Dequeue();
        if (!seen.Add(current.Id))
          continue;
        result.Add(current);
        EnqueueBases(current, queue);
      }
      return result;
    }

    private static void EnqueueBases(TypeMirror type, Queue<TypeMirror> queue)
    {
      if (type.BaseType != null)
        queue.Enqueue(type.BaseType);
      foreach (var @interface in type.GetInterfaces())
        queue.Enqueue(@interface);
    }

    /// <summary>
    /// The metadata type of the mirror, read from its module's metadata with the session's loader; type arguments,
    /// arrays, pointers and by-refs are built around it. A type parameter, or a type whose metadata can't be read,
    /// gives System.Object.
    /// </summary>
    [NotNull]
    public static IMetadataType ToMetadataType([NotNull] this TypeMirror type, [NotNull] SoftEvaluationContext context)
    {
      if (type.IsArray)
      {
        var rank = type.GetArrayRank();
        var isVector = rank == 1 && (type.FullName ?? "").EndsWith("[]", StringComparison.Ordinal);
        return new MetadataArrayType(type.GetElementType().ToMetadataType(context), (uint) rank, isVector);
      }
      if (type.IsPointer)
        return new MetadataPointerType(type.GetElementType().ToMetadataType(context));
      if (type.IsByRef)
        return new MetadataReferenceType(type.GetElementType().ToMetadataType(context));

      var typeInfo = GetTypeInfo(type, context);
      if (typeInfo == null)
        return new MetadataClassType(context.Session.MetadataStorage.MetadataLoader.GetWellKnownType(ElementType.Object), null);

      var arguments = type.IsGenericType && !type.IsGenericTypeDefinition
        ? type.GetGenericArguments().Select(x => x.ToMetadataType(context)).ToArray()
        : null;
      return new MetadataClassType(typeInfo, arguments);
    }

    [CanBeNull]
    private static IMetadataTypeInfo GetTypeInfo([NotNull] TypeMirror type, [NotNull] SoftEvaluationContext context)
    {
      if (IsGenericParameter(type))
        return null;
      var storage = context.Session.MetadataStorage;
      var assembly = storage.GetModuleMetadata(type.Module)?.MetadataAssembly
                     ?? storage.MetadataLoader.TryResolve(AssemblyNameInfo.Create(type.Assembly.GetName()));
      if (assembly == null)
        return null;
      return assembly.Internals.GetTypeInfoFromToken(new MetadataToken((uint) type.MetadataToken))
             ?? assembly.GetTypeFromQualifiedName(type.GetTypeDefinitionFqn(), false);
    }

    /// <summary>
    /// The mirror of a metadata type in the context's domain. Where the debuggee does not have it yet,
    /// <paramref name="forceLoad"/> (when given) may load what defines it, and it is looked up once more.
    /// </summary>
    [NotNull]
    public static TypeMirror ConstructTypeMirror([NotNull] this IMetadataType metadataType, [NotNull] SoftEvaluationContext context,
      [CanBeNull] Action<IMetadataType> forceLoad = null)
    {
      var vm = context.Session.VirtualMachine;
      var name = GetReflectionName(metadataType);
      var result = FindType(vm, name, context.Domain, GetAssemblyName(metadataType));
      if (result == null && forceLoad != null)
      {
        forceLoad(metadataType);
        result = FindType(vm, name, context.Domain, GetAssemblyName(metadataType));
      }
      return result ?? throw new EvaluatorException($"Type {metadataType.FullName} is not loaded in the debuggee");
    }

    /// <summary>The type with the reflection name, preferring the domain and the assembly given.</summary>
    [CanBeNull]
    public static TypeMirror FindType([NotNull] VirtualMachine vm, [NotNull] string reflectionName, [CanBeNull] AppDomainMirror domain,
      [CanBeNull] string assemblyName = null)
    {
      var types = vm.GetTypes(reflectionName, false);
      return types.FirstOrDefault(x => (domain == null || x.Assembly.Domain.Id == domain.Id) && (assemblyName == null || x.Assembly.GetName().Name == assemblyName))
             ?? types.FirstOrDefault(x => domain == null || x.Assembly.Domain.Id == domain.Id)
             ?? types.FirstOrDefault();
    }

    [CanBeNull]
    private static string GetAssemblyName(IMetadataType type) =>
      type is IMetadataClassType classType && classType.Type != null ? classType.Type.DeclaringAssemblyName?.Name ?? classType.Type.Assembly?.AssemblyName?.Name : null;

    /// <summary>
    /// The name the runtime parses a type by: "N.Outer+Inner`1[[System.Int32, mscorlib]]", "System.Int32[,]",
    /// "System.Byte*", "System.Int32&amp;".
    /// </summary>
    [NotNull]
    public static string GetReflectionName([NotNull] IMetadataType type)
    {
      switch (type)
      {
        case IMetadataArrayType arrayType:
          return GetReflectionName(arrayType.ElementType) + (arrayType.IsVector ? "[]" : "[" + new string(',', (int) arrayType.Rank - 1) + "]");
        case IMetadataPointerType pointerType:
          return GetReflectionName(pointerType.Type) + "*";
        case IMetadataReferenceType referenceType:
          return GetReflectionName(referenceType.Type) + "&";
        case IMetadataClassType classType when classType.Type != null:
          var builder = new StringBuilder(classType.Type.FullyQualifiedName);
          if (classType.Arguments.Length > 0)
          {
            builder.Append('[');
            builder.Append(string.Join(",", classType.Arguments.Select(x => "[" + GetReflectionName(x) + AssemblySuffix(x) + "]")));
            builder.Append(']');
          }
          return builder.ToString();
        default:
          return type.FullName;
      }
    }

    private static string AssemblySuffix(IMetadataType type)
    {
      while (type is IMetadataArrayType || type is IMetadataPointerType || type is IMetadataReferenceType)
        type = type is IMetadataArrayType array ? array.ElementType : type is IMetadataPointerType pointer ? pointer.Type : ((IMetadataReferenceType) type).Type;
      var name = GetAssemblyName(type);
      return name == null ? "" : ", " + name;
    }

    /// <summary>The reflection name of a mirrored type with each type in it mapped first (used to substitute type parameters).</summary>
    [NotNull]
    private static string GetReflectionName([NotNull] TypeMirror type, [NotNull] Func<TypeMirror, TypeMirror> map)
    {
      type = map(type);
      if (type.IsArray)
      {
        var rank = type.GetArrayRank();
        var isVector = rank == 1 && (type.FullName ?? "").EndsWith("[]", StringComparison.Ordinal);
        return GetReflectionName(type.GetElementType(), map) + (isVector ? "[]" : "[" + new string(',', rank - 1) + "]");
      }
      if (type.IsPointer)
        return GetReflectionName(type.GetElementType(), map) + "*";
      if (type.IsByRef)
        return GetReflectionName(type.GetElementType(), map) + "&";
      if (!type.IsGenericType)
        return type.FullName;
      var arguments = type.GetGenericArguments().Select(x => "[" + GetReflectionName(x, map) + ", " + map(x).Assembly.GetName().Name + "]");
      return type.GetTypeDefinitionFqn() + "[" + string.Join(",", arguments) + "]";
    }

    private static readonly TypeMirror[] EmptyTypes = new TypeMirror[0];

    private sealed class DefinitionEqualityComparer : IEqualityComparer<TypeMirror>
    {
      public bool Equals(TypeMirror x, TypeMirror y)
      {
        if (ReferenceEquals(x, y))
          return true;
        if (x == null || y == null)
          return false;
        return GetDefinition(x).Id == GetDefinition(y).Id;
      }

      public int GetHashCode(TypeMirror obj) => GetDefinition(obj).Id.GetHashCode();

      private static TypeMirror GetDefinition(TypeMirror type) =>
        type.IsGenericType && !type.IsGenericTypeDefinition && type.VirtualMachine.Version.AtLeast(2, 12) ? type.GetGenericTypeDefinition() : type;
    }
  }
}
