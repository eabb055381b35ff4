using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Debugger.Common.ManagedSymbols
{
  /// <summary>
  /// Imports in scope of a method's body, and a short presentation of symbol documents and methods.
  /// </summary>
  public static class ManagedSymbolMethodEx
  {
    /// <summary>
    /// The imports of the method's outermost import scope and of every scope enclosing it (file, namespace and
    /// project level), each import once.
    /// </summary>
    [NotNull]
    public static ISet<IManagedImport> GetImports([NotNull] this IManagedSymbolMethod method)
    {
      var result = new HashSet<IManagedImport>(ManagedImportComparer.Instance);
      for (var scope = FindImportScope(method.RootScope); scope != null; scope = scope.Parent)
        result.UnionWith(scope.Imports);
      return result;
    }

    /// <summary>
    /// The imports of <see cref="GetImports"/> that the assembly can satisfy: namespace imports, and type imports
    /// whose target type resolves in it.
    /// </summary>
    [NotNull]
    public static ISet<IManagedImport> GetAvailableImports([NotNull] this IManagedSymbolMethod method, [NotNull] IMetadataAssemblyInternals assembly)
    {
      var result = new HashSet<IManagedImport>(ManagedImportComparer.Instance);
      foreach (var import in method.GetImports())
      {
        if (import.TargetTypeString == null && import.TargetTypeToken.IsNil)
        {
          result.Add(import);
          continue;
        }
        var type = import.TargetTypeToken.IsNil
          ? assembly.GetTypeFromQualifiedName(import.TargetTypeString, true)
          : assembly.GetTypeFromToken(import.TargetTypeToken);
        if (type != null && !(type is NullType))
          result.Add(import);
      }
      return result;
    }

    [CanBeNull]
    private static IManagedImportScope FindImportScope([CanBeNull] IManagedLocalScope scope)
    {
      if (scope == null) return null;
      if (scope.ImportScope != null) return scope.ImportScope;
      return scope.Children.Select(FindImportScope).FirstOrDefault(x => x != null);
    }

    [NotNull]
    public static string GetPresentation([NotNull] this IManagedSymbolDocument document) =>
      $"{document.Url?.OriginUrl} ({document.Methods.Count} methods)";

    [NotNull]
    public static string GetPresentation([NotNull] this IManagedSymbolMethod method)
    {
      var first = method.SequencePoints.FirstOrDefault(x => !x.IsHidden);
      var where = first == null ? "no source" : $"{first.Document?.Url?.OriginUrl}:{first.StartLine}";
      return $"0x{method.Token:X8} at {where}";
    }
  }
}
