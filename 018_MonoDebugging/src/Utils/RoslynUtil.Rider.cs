/*
 * Roslyn helpers: a framework release-number threshold check and a validity test for metadata
 * references.
 */
using System;
using Microsoft.CodeAnalysis;
using  IgnoresAccessChecksToAttribute = System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute;

namespace Mono.Debugging.Utils
{
  public static partial class RoslynUtil
  {
    /// <summary>
    /// Example: 393295 returns true, 393294 returns false.
    /// </summary>
    private static bool CheckFor46PlusVersion(int releaseKey)
    {
      // Checking the version using >= enables forward compatibility.
      return releaseKey >= 393295; // .NET Framework 4.6 is installed
    }
    
    /// <summary>
    /// Returns false only for invalid assembly metadata, nameless module metadata, or a
    /// BadImageFormatException; any other metadata kind counts as valid, and other exceptions
    /// propagate.
    /// </summary>
    public static bool IsValidReference(this PortableExecutableReference reference)
    {
      try
      {
        var metadata = reference.GetMetadataNoCopy();
        switch (metadata)
        {
          case AssemblyMetadata assemblyMetadata:
            return assemblyMetadata.IsValidAssembly();
          case ModuleMetadata moduleMetadata:
            return moduleMetadata.Name != null;
        }
      }
      catch (BadImageFormatException)
      {
        return false;
      }

      return true;
    }
  }
}
