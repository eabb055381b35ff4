/*
 * Compares managed imports by value: two are equal when they are of the same runtime class and
 * have equal alias, target namespace, target type string and target type token. The hash mixes
 * those same four fields, so equal imports always hash alike, and a shared stateless instance
 * serves dictionaries and sets.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols
{
  public class ManagedImportComparer : IEqualityComparer<IManagedImport>
  {
    [NotNull]
    public static IEqualityComparer<IManagedImport> Instance { get; } = new ManagedImportComparer();

    public bool Equals(IManagedImport x, IManagedImport y)
    {
      if (ReferenceEquals(x, y))
        return true;
      if (x == null) 
        return false;
      if (y == null) 
        return false;
      // Different implementing classes never compare equal, even with identical fields.
      if (x.GetType() != y.GetType()) 
        return false;
      return string.Equals(x.Alias, y.Alias) && string.Equals(x.TargetNamespace, y.TargetNamespace) && string.Equals(x.TargetTypeString, y.TargetTypeString) && x.TargetTypeToken.Equals(y.TargetTypeToken);
    }

    public int GetHashCode(IManagedImport obj)
    {
      unchecked
      {
        var hashCode = obj.Alias != null ? obj.Alias.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ (obj.TargetNamespace != null ? obj.TargetNamespace.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (obj.TargetTypeString != null ? obj.TargetTypeString.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ obj.TargetTypeToken.GetHashCode();
        return hashCode;
      }
    }
  }
}
