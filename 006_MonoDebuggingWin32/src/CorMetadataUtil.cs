/*
 * Maps between debuggee runtime types (ICorDebugType) and metadata types, in both directions. The
 * runtime-to-metadata direction visits the parts of an ICorDebugType with a type transform. It
 * builds metadata classes, pointers, byrefs and arrays, and resolves named classes through the
 * session's per-module metadata. The metadata-to-runtime direction recurses over a metadata type
 * and substitutes generic parameters from the caller's type and method arguments. It then finds
 * the loaded class among the current app domain's modules and asks the runtime for the
 * parameterized, array or pointer type. Both directions rely on the session having metadata for
 * the modules involved.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Win32.Utils;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Win32.CorAppDomainsInfo;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// Converts between the runtime's types (ICorDebugType) and the types of the modules' metadata.
  /// </summary>
  public static class CorMetadataUtil
  {
    /// <summary>
    /// Shared empty argument list for the non-generic named types built here and by the object
    /// adaptor.
    /// </summary>
    public static readonly IMetadataType[] EmptyMetadataTypes = new IMetadataType[0];

    /// <summary>
    /// Forwards to the helper of the same name in the Utils namespace.
    /// </summary>
    public static MetadataToken GetMetadataToken([NotNull] ICorDebugModule module) => Utils.CorMetadataUtil.GetMetadataToken(module);

    /// <summary>The method, with its owner type, that the function's token names in its module's metadata.</summary>
    [CanBeNull]
    public static MethodSpecification GetMethodInfo([NotNull] this ICorDebugFunction function, [NotNull] CorDebuggerSession session)
    {
      // Null when the session has no metadata for the function's module; the null-conditional then
      // makes the whole result null.
      var metadata = session.GetMetadataForModule(function.GetModule());
      return metadata?.GetMethodFromToken(new MetadataToken(function.GetToken()));
    }

    /// <summary>Whether a step into the method goes on through it ([DebuggerStepThrough], [DebuggerNonUserCode]).</summary>
    public static bool ShouldStepThrough([NotNull] this MethodSpecification method) =>
      MetadataUtil.HasAttributeOfTypes(method.Method, typeof(System.Diagnostics.DebuggerStepThroughAttribute), typeof(System.Diagnostics.DebuggerNonUserCodeAttribute));

    /// <summary>
    /// Walks the runtime type with MetadataTypeTransform. A class whose module metadata or token
    /// cannot be resolved comes back as NullType.Instance rather than null, so the result is never
    /// null.
    /// </summary>
    [NotNull]
    public static IMetadataType GetMetadataType([NotNull] this ICorDebugType type, [NotNull] CorDebuggerSession session)
    {
      return type.Transform(new MetadataTypeTransform(session));
    }

    /// <summary>
    /// Converts element by element and keeps the order; an empty input gives an empty array.
    /// </summary>
    [NotNull]
    public static IMetadataType[] ConstructMetadataTypes([NotNull] this ICorDebugType[] types, [NotNull] CorDebuggerSession session)
    {
      return types.Select(x => x.GetMetadataType(session)).ToArray();
    }

    /// <summary>
    /// The module is taken from the class of the unwrapped type.
    /// </summary>
    [NotNull]
    public static ICorDebugModule GetCorTypeModule([NotNull] this ICorDebugType type, [NotNull] CorEvaluationContext ctx)
    {
      return type.UnwrapType().GetClass().GetModule();
    }

    [NotNull]
    public static ICorDebugClass GetCorTypeClass([NotNull] ICorDebugType type, [NotNull] CorEvaluationContext ctx)
    {
      return type.UnwrapType().GetClass();
    }

    /// <summary>References, byrefs and pointers: their values hold an address.</summary>
    public static bool IsPointerLike(this CorElementType type)
    {
      // Only these element types count; primitives such as ELEMENT_TYPE_I4 and value types return
      // false.
      switch (type)
      {
        case CorElementType.ELEMENT_TYPE_PTR:
        case CorElementType.ELEMENT_TYPE_BYREF:
        case CorElementType.ELEMENT_TYPE_CLASS:
        case CorElementType.ELEMENT_TYPE_OBJECT:
        case CorElementType.ELEMENT_TYPE_STRING:
        case CorElementType.ELEMENT_TYPE_ARRAY:
        case CorElementType.ELEMENT_TYPE_SZARRAY:
          return true;
        default:
          return false;
      }
    }

    [NotNull]
    public static ICorDebugType ConstructCorType([NotNull] this IMetadataType type, [NotNull] CorEvaluationContext ctx)
    {
      // Both argument arrays are empty, so the type must not contain generic parameter references:
      // such a reference would index past the end of an empty array.
      return type.ConstructCorType(EmptyArray<ICorDebugType>.Instance, EmptyArray<ICorDebugType>.Instance, ctx);
    }

    [NotNull]
    public static ICorDebugType[] ConstructCorTypes([NotNull] this IMetadataType[] types, [NotNull] ICorDebugType[] typeArgs,
      [NotNull] ICorDebugType[] methodArgs, [NotNull] CorEvaluationContext ctx)
    {
      return types.Select(x => x.ConstructCorType(typeArgs, methodArgs, ctx)).ToArray();
    }

    /// <summary>
    /// The runtime type of a metadata type, generic parameters taken from the given arguments. When the class is not
    /// loaded in the debuggee yet, onTypeNotLoaded is called (it may load it) and the lookup is tried once more.
    /// </summary>
    [NotNull]
    public static ICorDebugType ConstructCorType([NotNull] this IMetadataType type, [NotNull] ICorDebugType[] typeArgs,
      [NotNull] ICorDebugType[] methodArgs, [NotNull] CorEvaluationContext ctx, [CanBeNull] Action<IMetadataType> onTypeNotLoaded = null)
    {
      // Recurses through the structure of the metadata type. Composite types are built from their
      // inner parts first, because the runtime parameterizes array, pointer, byref and generic
      // types by already-built runtime types.
      switch (type)
      {
        case IMetadataGenericArgumentReferenceType argument:
          // Index is the parameter's position. For a method M<A,B>, B has Kind Method and Index 1,
          // so methodArgs[1] is returned. There is no bounds check, so the arrays must cover every
          // referenced index.
          var index = (int) argument.Argument.Index;
          return argument.Argument.Kind == GenericArgumentKind.Method ? methodArgs[index] : typeArgs[index];
        case IMetadataArrayType array:
          // IsVector separates single-dimension zero-based arrays (SZARRAY) from general arrays;
          // the general arrays also carry their rank.
          var elementType = array.ElementType.ConstructCorType(typeArgs, methodArgs, ctx, onTypeNotLoaded);
          return GetArrayOrPointerType(ctx, array.IsVector ? CorElementType.ELEMENT_TYPE_SZARRAY : CorElementType.ELEMENT_TYPE_ARRAY, array.Rank, elementType);
        case IMetadataPointerType pointer:
          // Pointers and byrefs have no rank, so 0 is passed.
          return GetArrayOrPointerType(ctx, CorElementType.ELEMENT_TYPE_PTR, 0, pointer.Type.ConstructCorType(typeArgs, methodArgs, ctx, onTypeNotLoaded));
        case IMetadataReferenceType reference:
          return GetArrayOrPointerType(ctx, CorElementType.ELEMENT_TYPE_BYREF, 0, reference.Type.ConstructCorType(typeArgs, methodArgs, ctx, onTypeNotLoaded));
        case IMetadataClassType classType:
          // Generic arguments are converted before the class lookup, so an argument type that is
          // not loaded is met (and handed to onTypeNotLoaded) before the outer class is.
          var arguments = classType.Arguments.Select(x => x.ConstructCorType(typeArgs, methodArgs, ctx, onTypeNotLoaded)).ToArray();
          var corClass = FindClass(ctx, classType.Type);
          // Only one retry is made. If the class is still not found after the callback, the
          // InvalidOperationException below follows.
          if (corClass == null && onTypeNotLoaded != null)
          {
            onTypeNotLoaded(classType);
            corClass = FindClass(ctx, classType.Type);
          }
          if (corClass == null)
            throw new InvalidOperationException($"Type {classType.FullName} is not loaded in the debuggee");
          // The runtime is told whether the parameterized type is a value type or a reference
          // type.
          var elementKind = classType.IsValueType() ? CorElementType.ELEMENT_TYPE_VALUETYPE : CorElementType.ELEMENT_TYPE_CLASS;
          // The argument count passed is the length of the converted arguments; a failing HRESULT
          // is checked by AssertSucceeded.
          corClass.QIStrong<ICorDebugClass2>().GetParameterizedType(elementKind, (uint) arguments.Length, arguments, out var result)
            .AssertSucceeded("class2.GetParameterizedType()");
          return result;
        default:
          throw new NotSupportedException($"Cannot construct the runtime type of {type.FullName}");
      }
    }

    /// <summary>
    /// Array, pointer and byref types are obtained from the app domain of the context's thread; the
    /// rank is 0 for pointers and byrefs.
    /// </summary>
    private static ICorDebugType GetArrayOrPointerType(CorEvaluationContext ctx, CorElementType kind, uint rank, ICorDebugType elementType)
    {
      ctx.Thread.GetAppDomain().QIStrong<ICorDebugAppDomain2>().GetArrayOrPointerType(kind, rank, elementType, out var result)
        .AssertSucceeded("appDomain2.GetArrayOrPointerType()");
      return result;
    }

    /// <summary>The class of the type, from the module of the current app domain that defines it.</summary>
    [CanBeNull]
    private static ICorDebugClass FindClass(CorEvaluationContext ctx, IMetadataTypeInfo typeInfo)
    {
      // Resolves in three steps. First the module is found by assembly simple name. Then the fully
      // qualified name is resolved in that assembly's metadata. Finally the token is mapped back
      // to a runtime class.
      var appDomain = ctx.Thread.GetAppDomain();
      var appDomainInfo = ctx.Session.AppDomainsManager.GetOrCreateAppDomainInfo(appDomain);
      // The declaring assembly name is preferred; the type's own assembly name is the fallback.
      var assemblyName = typeInfo.DeclaringAssemblyName?.Name ?? typeInfo.Assembly?.AssemblyName?.Name;
      // Names are compared case-insensitively and the first matching module wins.
      var moduleInfo = appDomainInfo.GetAllModules().FirstOrDefault(x =>
        string.Equals(x.Metadata?.MetadataAssembly?.AssemblyName?.Name, assemblyName, StringComparison.OrdinalIgnoreCase));
      var definition = moduleInfo?.Metadata?.MetadataAssembly?.GetTypeFromQualifiedName(typeInfo.FullyQualifiedName, false);
      if (definition == null) return null;
      // A negative HRESULT from GetClassFromToken is reported as null, the same as a missing
      // definition.
      return moduleInfo.Module.GetClassFromToken(definition.Token.Value, out var corClass) >= 0 ? corClass : null;
    }

    /// <summary>Builds metadata types from the parts of a runtime type.</summary>
    private sealed class MetadataTypeTransform : ICorTypeToAnotherTypeTransform<IMetadataType>
    {
      private readonly CorDebuggerSession mySession;

      public MetadataTypeTransform(CorDebuggerSession session)
      {
        mySession = session;
      }

      /// <summary>
      /// Resolves the class by its token in its module's metadata. NullType.Instance is returned
      /// when the session has no metadata for that module or the token is unknown.
      /// </summary>
      public IMetadataType CreateNamedType(ICorDebugClass corDebugClass, IMetadataType[] typeArguments)
      {
        var metadata = mySession.GetMetadataForModule(corDebugClass.GetModule());
        var typeInfo = metadata?.GetTypeInfoFromToken(new MetadataToken(corDebugClass.GetToken()));
        return typeInfo == null ? NullType.Instance : new MetadataClassType(typeInfo, typeArguments);
      }

      public IMetadataType CreateByElementType(ElementType elementType)
      {
        // Primitive and other well-known element types come from the loader's well-known types and
        // carry no type arguments.
        var typeInfo = mySession.MetadataStorage.Loader.GetWellKnownType(elementType);
        return typeInfo == null ? NullType.Instance : new MetadataClassType(typeInfo, EmptyMetadataTypes);
      }

      public IMetadataType CreatePointerType(IMetadataType underlyingType) => new MetadataPointerType(underlyingType);

      public IMetadataType CreateByRefType(IMetadataType underlyingType) => new MetadataReferenceType(underlyingType);

      /// <summary>
      /// A single-dimension zero-based array is always a vector of rank 1.
      /// </summary>
      public IMetadataType CreateSzArrayType(IMetadataType elementType) => new MetadataArrayType(elementType, 1, true);

      /// <summary>
      /// Sizes and lower bounds are dropped; only the rank is kept, with IsVector false.
      /// </summary>
      public IMetadataType CreateMdArrayType(IMetadataType elementType, uint nRank, uint[] sizes, int[] lowBounds) =>
        new MetadataArrayType(elementType, nRank, false);

      /// <summary>
      /// A COM object's type is treated as the plain, non-generic named type of its class.
      /// </summary>
      public IMetadataType CreateComObjectType(ICorDebugClass corDebugClass, ICorDebugComObjectValue comObjectValue) =>
        CreateNamedType(corDebugClass, EmptyMetadataTypes);
    }
  }
}
