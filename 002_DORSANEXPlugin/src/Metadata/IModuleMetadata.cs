using System;
using DORSANEX.Plugin.Implementation.ActualIssuesService;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Util;

namespace DORSANEX.Plugin.Metadata
{
  public interface IModuleMetadata
  {
    [NotNull]
    FileSystemPath ModulePath { get; }

    bool IsImageBodyLoaded { get; }
    
    Guid MVID { get; }

    /// <summary>
    /// <para>Calculates method's start IL offset hash</para>
    /// <para>The return value is "result hash + error code"</para>
    /// </summary>
    long? CalculateHash(MetadataToken methodToken);

    /// Why I use List<KeyValuePair<MetadataToken, long>> in the signature
    /// instead of much more specific Dictionary<MetadataToken, long>
    /// The Dictionary does not maintain elements order whilst we need
    /// for method offsets to be sorted in ascending order.
    ///    
    /// Why I don't use SortedDictionary<TKey, TValue> - because
    /// I don't need to lookup. Moreover, I don't have prepared capacity in such case,
    /// it slows down insertions cause of the underlying data structures.
    /// In sum, it's just better to fill a List<> and then sort it
    System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<MetadataToken, long>>
      GetMethodsHashes(TypeFqnAndMethodName typeFqnAndMethodName);
  }

  public interface IModulePdb
  {
    Model.Document GetDebugDocument(int index);
    /// <summary>
    /// Sequence points give source ranges for a method's IL.
    /// </summary>
    JetBrains.Metadata.Debug.SequencePoint[] GetSequencePoints(MetadataToken methodToken);
  }
}
