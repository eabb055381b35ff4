/*
 * A value key that names a method by the full name of its declaring type and its method name. It
 * can be built from reader metadata or from a model Method, so archived methods match by name
 * across module versions. Equality compares both strings ordinally, and the hash combines both.
 */
using System;
using DORSANEX.Plugin.Model;
using JetBrains.Metadata.Reader.API;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  [System.Diagnostics.DebuggerDisplay("Name = {myTypeFqn}.{myMethodName}")]
  public struct TypeFqnAndMethodName : IEquatable<TypeFqnAndMethodName>
  {
    private readonly string myTypeFqn;
    private readonly string myMethodName;

    public TypeFqnAndMethodName(IMetadataMethod metadataMethod)
    {
      myTypeFqn = metadataMethod.DeclaringType.FullyQualifiedName;
      myMethodName = metadataMethod.Name;
    }

    /// <summary>
    /// Uses the Method's NameParts; those parts must produce the same strings as the metadata
    /// constructor for lookups to match.
    /// </summary>
    public TypeFqnAndMethodName(Method method)
    { 
      myTypeFqn = method.NameParts.NamespaceAndType;
      myMethodName = method.NameParts.Name;
    }

    private TypeFqnAndMethodName(string typeFqn, string methodName)
    {
      myTypeFqn = typeFqn;
      myMethodName = methodName;
    }

    public bool Equals(TypeFqnAndMethodName other)
    {
      return myTypeFqn == other.myTypeFqn && myMethodName == other.myMethodName;
    }

    public override bool Equals(object obj)
    {
      return obj is TypeFqnAndMethodName f && Equals(f);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Multiplying by 397 before the XOR stops identical type and method names from cancelling
        // to zero, as a plain XOR would.
        return (myTypeFqn.GetHashCode() * 397) ^ myMethodName.GetHashCode();
      }
    }

    public static bool operator ==(TypeFqnAndMethodName left, TypeFqnAndMethodName right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(TypeFqnAndMethodName left, TypeFqnAndMethodName right)
    {
      return !left.Equals(right);
    }

    /// <summary>
    /// Empty holds two empty strings, so it is unequal to a default instance, whose fields are
    /// null.
    /// </summary>
    public static readonly TypeFqnAndMethodName Empty = new TypeFqnAndMethodName(string.Empty, string.Empty);
  }
}
