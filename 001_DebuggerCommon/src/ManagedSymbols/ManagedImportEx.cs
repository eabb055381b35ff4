/*
 * Resolves an import's target type in an assembly, by token when it has one, else by qualified
 * type name; tokens of other kinds give the null-type placeholder.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;

namespace Debugger.Common.ManagedSymbols
{
  public static class ManagedImportEx
  {
    [CanBeNull]
    public static IMetadataType TryResolveType([NotNull] this IManagedImport import, [NotNull] IMetadataAssembly assembly)
    {
      var token = import.TargetTypeToken;
      if (token.IsNil)
      {
        return import.TargetTypeString != null 
          ? assembly.Internals.GetTypeFromQualifiedName(import.TargetTypeString, true) 
          : NullType.Instance;
      }
     
      if (!token.IsTypeDef && !token.IsTypeRef && !token.IsTypeSpec)
        return NullType.Instance;
        
      var type = assembly.Internals.GetTypeFromToken(token);
      // && binds tighter than ||, so a TypeDef token is always re-resolved through type info, and
      // a TypeRef only when the first lookup gave null.
      if (type == null && token.IsTypeRef || token.IsTypeDef)
        type = assembly.Internals.GetTypeInfoFromToken(token).ToClassType();

      return type ?? NullType.Instance;
    }
  }
}
