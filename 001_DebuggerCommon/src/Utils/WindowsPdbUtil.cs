/*
 * Turns one import string from a Windows PDB into a ManagedImport, splitting off an alias from a
 * type or namespace target and always using a nil token.
 */
using System;
using JetBrains.Annotations;
using Debugger.Common.ManagedSymbols;
using JetBrains.Metadata.Access;

namespace Debugger.Common.Utils
{
  public static class WindowsPdbUtil
  {
    public static IManagedImport ParseNamespace([NotNull] this string @namespace)
    {
      var parts = @namespace.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 2)
        return new ManagedImport(null, @namespace, null, MetadataToken.Nil);
      var alias = parts[0];
      var clrImport = parts[1];
      // The first character of the second space-separated part selects the kind, and parts after
      // the second are ignored. "A UFoo.Bar" gives alias A with namespace Foo.Bar, and "A
      // TFoo.Baz" gives alias A with type Foo.Baz. Any other letter, or fewer than two parts,
      // gives a plain namespace holding the whole input.
      switch (clrImport[0])
      {
        case 'T':
          var typeName = clrImport.Substring(1);
          return new ManagedImport(alias, null, typeName, MetadataToken.Nil);
        case 'U':
          var namespaceName = clrImport.Substring(1);
          return new ManagedImport(alias, namespaceName, null, MetadataToken.Nil);
      }
      return new ManagedImport(null, @namespace, null, MetadataToken.Nil);
    }
  }
}
