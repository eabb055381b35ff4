// Part of the Roslyn expression evaluator replacement: maps metadata handles of a module (types, methods, signatures)
// to the compilation's symbols, by name and signature through the public API.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection.Metadata;

namespace Microsoft.CodeAnalysis.CSharp.ExpressionEvaluator
{
  internal sealed class MetadataSymbolResolver : ISignatureTypeProvider<ITypeSymbol, MetadataSymbolResolver.Context>
  {
    private readonly CSharpCompilation myCompilation;
    private readonly IModuleSymbol myModule;
    private readonly MetadataReader myReader;

    public MetadataSymbolResolver(CSharpCompilation compilation, IModuleSymbol module)
    {
      myCompilation = compilation;
      myModule = module;
      myReader = module.GetMetadata().GetMetadataReader();
    }

    public MetadataReader Reader => myReader;

    internal sealed class Context
    {
      public Context(ImmutableArray<ITypeParameterSymbol> typeParameters, ImmutableArray<ITypeParameterSymbol> methodParameters)
      {
        TypeParameters = typeParameters;
        MethodParameters = methodParameters;
      }

      public ImmutableArray<ITypeParameterSymbol> TypeParameters { get; }
      public ImmutableArray<ITypeParameterSymbol> MethodParameters { get; }
    }

    /// <summary>All type parameters of the type, those of its outer types first, as metadata numbers them.</summary>
    public static ImmutableArray<ITypeParameterSymbol> GetAllTypeParameters(INamedTypeSymbol type)
    {
      var result = new List<ITypeParameterSymbol>();
      for (var current = type; current != null; current = current.ContainingType)
        result.InsertRange(0, current.TypeParameters);
      return result.ToImmutableArray();
    }

    public INamedTypeSymbol GetType(TypeDefinitionHandle handle)
    {
      var definition = myReader.GetTypeDefinition(handle);
      var name = myReader.GetString(definition.Name);
      var declaring = definition.GetDeclaringType();
      if (!declaring.IsNil)
        return GetType(declaring)?.GetTypeMembers().FirstOrDefault(x => x.MetadataName == name);
      INamespaceSymbol ns = myModule.GlobalNamespace;
      var nsName = myReader.GetString(definition.Namespace);
      if (nsName.Length > 0)
        foreach (var part in nsName.Split('.'))
          ns = ns?.GetNamespaceMembers().FirstOrDefault(x => x.Name == part);
      return ns?.GetTypeMembers().FirstOrDefault(x => x.MetadataName == name);
    }

    public INamedTypeSymbol GetType(int typeToken) => GetType((TypeDefinitionHandle) System.Reflection.Metadata.Ecma335.MetadataTokens.EntityHandle(typeToken));

    /// <summary>The method by its definition: the declaring type's method of that name whose signature matches.</summary>
    public IMethodSymbol GetMethod(MethodDefinitionHandle handle)
    {
      var definition = myReader.GetMethodDefinition(handle);
      var type = GetType(definition.GetDeclaringType());
      if (type == null) return null;
      var name = myReader.GetString(definition.Name);
      var typeParameters = GetAllTypeParameters(type);
      foreach (var candidate in type.GetMembers().OfType<IMethodSymbol>().Where(x => x.MetadataName == name))
      {
        var signature = definition.DecodeSignature(this, new Context(typeParameters, candidate.TypeParameters));
        // Only the name, generic arity and parameter types are compared, and by-ref and modifiers
        // are already dropped, so methods that differ only in return type, ref kind or modifiers
        // resolve to the first candidate; Roslyn's own module symbols map each handle to its one
        // method.
        if (signature.ParameterTypes.Length == candidate.Parameters.Length && signature.GenericParameterCount == candidate.TypeParameters.Length &&
            signature.ParameterTypes.Zip(candidate.Parameters, (x, y) => SymbolEqualityComparer.Default.Equals(x, y.Type)).All(x => x))
          return candidate;
      }
      return null;
    }

    /// <summary>The types of a method's local slots, from its local signature.</summary>
    public ImmutableArray<ITypeSymbol> GetLocalTypes(int localSignatureToken, IMethodSymbol method)
    {
      if ((localSignatureToken & 0xFFFFFF) == 0) return ImmutableArray<ITypeSymbol>.Empty;
      var handle = (StandaloneSignatureHandle) System.Reflection.Metadata.Ecma335.MetadataTokens.EntityHandle(localSignatureToken);
      return myReader.GetStandaloneSignature(handle).DecodeLocalSignature(this, new Context(GetAllTypeParameters(method.ContainingType), method.TypeParameters));
    }

    public ITypeSymbol GetPrimitiveType(PrimitiveTypeCode typeCode)
    {
      switch (typeCode)
      {
        case PrimitiveTypeCode.Boolean: return myCompilation.GetSpecialType(SpecialType.System_Boolean);
        case PrimitiveTypeCode.Byte: return myCompilation.GetSpecialType(SpecialType.System_Byte);
        case PrimitiveTypeCode.Char: return myCompilation.GetSpecialType(SpecialType.System_Char);
        case PrimitiveTypeCode.Double: return myCompilation.GetSpecialType(SpecialType.System_Double);
        case PrimitiveTypeCode.Int16: return myCompilation.GetSpecialType(SpecialType.System_Int16);
        case PrimitiveTypeCode.Int32: return myCompilation.GetSpecialType(SpecialType.System_Int32);
        case PrimitiveTypeCode.Int64: return myCompilation.GetSpecialType(SpecialType.System_Int64);
        case PrimitiveTypeCode.IntPtr: return myCompilation.GetSpecialType(SpecialType.System_IntPtr);
        case PrimitiveTypeCode.Object: return myCompilation.GetSpecialType(SpecialType.System_Object);
        case PrimitiveTypeCode.SByte: return myCompilation.GetSpecialType(SpecialType.System_SByte);
        case PrimitiveTypeCode.Single: return myCompilation.GetSpecialType(SpecialType.System_Single);
        case PrimitiveTypeCode.String: return myCompilation.GetSpecialType(SpecialType.System_String);
        case PrimitiveTypeCode.TypedReference: return myCompilation.GetSpecialType(SpecialType.System_TypedReference);
        case PrimitiveTypeCode.UInt16: return myCompilation.GetSpecialType(SpecialType.System_UInt16);
        case PrimitiveTypeCode.UInt32: return myCompilation.GetSpecialType(SpecialType.System_UInt32);
        case PrimitiveTypeCode.UInt64: return myCompilation.GetSpecialType(SpecialType.System_UInt64);
        case PrimitiveTypeCode.UIntPtr: return myCompilation.GetSpecialType(SpecialType.System_UIntPtr);
        default: return myCompilation.GetSpecialType(SpecialType.System_Void);
      }
    }

    /// <summary>
    /// A type definition that cannot be found gives object in this stub, whereas Roslyn's own
    /// metadata import gives an error type symbol instead.
    /// </summary>
    public ITypeSymbol GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) =>
      GetType(handle) ?? myCompilation.GetSpecialType(SpecialType.System_Object);

    /// <summary>A referenced type by its full metadata name (outer types joined by '+').</summary>
    public ITypeSymbol GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
    {
      var name = GetFullName(reader, handle);
      // An unresolved reference also falls back to object here, rather than to the error type
      // symbol that Roslyn's import would give.
      return myCompilation.GetTypeByMetadataName(name) ??
             myCompilation.References.Select(myCompilation.GetAssemblyOrModuleSymbol).OfType<IAssemblySymbol>()
               .Select(x => x.GetTypeByMetadataName(name)).FirstOrDefault(x => x != null) ??
             (ITypeSymbol) myCompilation.GetSpecialType(SpecialType.System_Object);
    }

    private static string GetFullName(MetadataReader reader, TypeReferenceHandle handle)
    {
      var reference = reader.GetTypeReference(handle);
      var name = reader.GetString(reference.Name);
      if (reference.ResolutionScope.Kind == HandleKind.TypeReference)
        return GetFullName(reader, (TypeReferenceHandle) reference.ResolutionScope) + "+" + name;
      var ns = reader.GetString(reference.Namespace);
      return ns.Length == 0 ? name : ns + "." + name;
    }

    public ITypeSymbol GetTypeFromSpecification(MetadataReader reader, Context genericContext, TypeSpecificationHandle handle, byte rawTypeKind) =>
      reader.GetTypeSpecification(handle).DecodeSignature(this, genericContext);

    public ITypeSymbol GetGenericInstantiation(ITypeSymbol genericType, ImmutableArray<ITypeSymbol> typeArguments) =>
      genericType is INamedTypeSymbol named ? ConstructFlattened(named, typeArguments) : genericType;

    /// <summary>Metadata gives the arguments of the outer types and the type in one list; Roslyn takes them per type.</summary>
    private static INamedTypeSymbol ConstructFlattened(INamedTypeSymbol type, ImmutableArray<ITypeSymbol> arguments)
    {
      var outerCount = arguments.Length - type.TypeParameters.Length;
      var container = type.ContainingType;
      if (container != null && outerCount > 0)
        type = ConstructFlattened(container, arguments.Take(outerCount).ToImmutableArray()).GetTypeMembers(type.Name, type.Arity).First();
      return type.TypeParameters.Length == 0 ? type : type.Construct(arguments.Skip(outerCount).ToArray());
    }

    public ITypeSymbol GetGenericTypeParameter(Context genericContext, int index) => genericContext.TypeParameters[index];
    public ITypeSymbol GetGenericMethodParameter(Context genericContext, int index) => genericContext.MethodParameters[index];
    public ITypeSymbol GetSZArrayType(ITypeSymbol elementType) => myCompilation.CreateArrayTypeSymbol(elementType);
    public ITypeSymbol GetArrayType(ITypeSymbol elementType, ArrayShape shape) => myCompilation.CreateArrayTypeSymbol(elementType, shape.Rank);
    public ITypeSymbol GetByReferenceType(ITypeSymbol elementType) => elementType;
    public ITypeSymbol GetPointerType(ITypeSymbol elementType) => myCompilation.CreatePointerTypeSymbol(elementType);
    public ITypeSymbol GetPinnedType(ITypeSymbol elementType) => elementType;
    /// <summary>
    /// Custom modifiers are dropped here, while Roslyn keeps them on the symbols it imports.
    /// </summary>
    public ITypeSymbol GetModifiedType(ITypeSymbol modifier, ITypeSymbol unmodifiedType, bool isRequired) => unmodifiedType;
    /// <summary>
    /// Function pointers become IntPtr here, whereas Roslyn imports them as function pointer type
    /// symbols.
    /// </summary>
    public ITypeSymbol GetFunctionPointerType(MethodSignature<ITypeSymbol> signature) => myCompilation.GetSpecialType(SpecialType.System_IntPtr);
  }
}
