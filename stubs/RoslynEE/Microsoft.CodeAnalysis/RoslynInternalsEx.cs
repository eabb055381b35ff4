// Stand-in for Roslyn internals (Diagnostic.Arguments, PortableExecutableReference.GetMetadataNoCopy,
// AssemblyMetadata.IsValidAssembly): the same answers, through the public API where it has them and through the
// internal member itself otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.CodeAnalysis
{
  public static class RoslynInternalsEx
  {
    private static readonly PropertyInfo ourDiagnosticArguments =
      typeof(Diagnostic).GetProperty("Arguments", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    extension(Diagnostic diagnostic)
    {
      /// <summary>The arguments the diagnostic's message was formatted with (symbols, names, numbers); empty when the
      /// diagnostic has none.</summary>
      public IReadOnlyList<object> Arguments =>
        ourDiagnosticArguments?.GetValue(diagnostic) as IReadOnlyList<object> ?? Array.Empty<object>();
    }

    /// <summary>The reference's metadata (read once and cached by the reference).</summary>
    public static Metadata GetMetadataNoCopy(this PortableExecutableReference reference) => reference.GetMetadata();

    /// <summary>Whether the first module is an assembly manifest module and the others are plain modules.</summary>
    public static bool IsValidAssembly(this AssemblyMetadata metadata)
    {
      var modules = metadata.GetModules();
      return modules.Length > 0 && modules[0].GetMetadataReader().IsAssembly &&
             modules.Skip(1).All(x => !x.GetMetadataReader().IsAssembly);
    }
  }
}
