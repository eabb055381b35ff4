/*
 * Plain immutable holders: one for a method's module, token, declaring type, name, optional
 * sequence points and IL hash, one for a type's token, name and namespace.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;

namespace DORSANEX.Plugin.Metadata {
  public class MetadataMethod {
    /// <summary>
    /// sequencePoints may be null. ilHash is a Lazy, so whatever computes it runs only when its
    /// Value is first read.
    /// </summary>
    public MetadataMethod(IModuleMetadata moduleMetadata, MetadataToken token, MetadataType type, string name, [CanBeNull] SequencePoint[] sequencePoints, Lazy<long?> ilHash) {
      ModuleMetadata = moduleMetadata;
      Token = token;
      Type = type;
      Name = name;
      SequencePoints = sequencePoints;
      IlHash = ilHash;
    }

    public IModuleMetadata ModuleMetadata { get; }
    public MetadataToken Token { get; }
    public MetadataType Type { get; }
    public string Name { get; }
    public Lazy<long?> IlHash { get; }
    [CanBeNull]
    public SequencePoint[] SequencePoints { get; }
  }

  public class MetadataType {
    public MetadataType(MetadataToken token, string name, string ns) {
      Token = token;
      Name = name;
      Namespace = ns;
    }

    public MetadataToken Token { get; }
    public string Name { get; }
    public string Namespace { get; }
  }
}
