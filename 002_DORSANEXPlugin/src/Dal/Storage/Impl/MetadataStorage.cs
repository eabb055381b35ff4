/*
 * Keeps five separate stores, one each for modules, methods, documents, sequence points and method
 * name parts. Each store is built with its own equality comparer and id generator. Every public
 * method forwards a single get-or-create or get-by-id call to the matching store, so identity is
 * decided entirely by the comparers below.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class MetadataStorage : IMetadataStorage
  {
    private readonly SimpleElementStorage<Module, ModuleId>
      myModuleStorage = new SimpleElementStorage<Module, ModuleId>(new ModuleComparer(), IdGenerator.GetModuleIdGenerator());

    private readonly SimpleElementStorage<Method, MethodId>
      myMethodStorage = new SimpleElementStorage<Method, MethodId>(new MethodComparer(), IdGenerator.GetMethodIdGenerator());

    private readonly SimpleElementStorage<Document, DocumentId>
      myDocumentStorage = new SimpleElementStorage<Document, DocumentId>(new DocumentComparer(), IdGenerator.GetDocumentIdGenerator());

    private readonly SimpleElementStorage<SequencePoint, SequencePointId>
      mySequencePointStorage = new SimpleElementStorage<SequencePoint, SequencePointId>(new SequencePointComparer(),
        IdGenerator.GetSequencePointIdGenerator());

    private readonly SimpleElementStorage<MethodNameParts, MethodNamePartsId> myMethodNamePartsStorage
      = new SimpleElementStorage<MethodNameParts, MethodNamePartsId>(new MethodNamePartsComparer(), IdGenerator.GetMethodNamePartsIdGenerator());

    /// <summary>
    /// Two modules match only when both MVID and path are equal. Because MVID is a Guid, a null
    /// module never matches a non-null one.
    /// </summary>
    private struct ModuleComparer : IEqualityComparer<Module>
    {
      public bool Equals(Module x, Module y)
      {
        return x?.MVID == y?.MVID && x?.Path == y?.Path;
      }

      public int GetHashCode(Module obj)
      {
        // This combines the MVID hash with the path hash. obj is dereferenced directly, so it must
        // be non-null.
        return obj.MVID.GetHashCode().AddHash(obj.Path.GetHashCode());
      }
    }

    /// <summary>
    /// Method identity rests purely on two ids: the module id and the name-parts id. Two methods
    /// with the same ids match even if they were built separately.
    /// </summary>
    private struct MethodComparer : IEqualityComparer<Method>
    {
      public bool Equals(Method x, Method y)
      {
        return x?.ModuleId == y?.ModuleId && x?.NamePartsId == y?.NamePartsId;
      }

      public int GetHashCode(Method obj)
      {
        return obj.ModuleId.GetHashCode().AddHash(obj.NamePartsId.GetHashCode());
      }
    }

    /// <summary>
    /// Documents match on the checksum contents, the checksum algorithm id and the path, all three
    /// together.
    /// </summary>
    private struct DocumentComparer : IEqualityComparer<Document>
    {
      public bool Equals(Document x, Document y)
      {
        return ChecksumEquals(x?.Checksum, y?.Checksum) && x?.ChecksumAlgorithmId == y?.ChecksumAlgorithmId && x?.Path == y?.Path;
      }

      public int GetHashCode(Document obj)
      {
        return obj.Checksum.GetArrayHash().AddHash(obj.ChecksumAlgorithmId.GetHashCode()).AddHash(obj.Path.GetHashCode());
      }

      /// <summary>
      /// Two null checksums count as equal, and one null never equals a non-null array. Otherwise
      /// the arrays are compared element by element, so {1,2} matches a separate {1,2} array but
      /// not {1,2,3}.
      /// </summary>
      private static bool ChecksumEquals(byte[] x, byte[] y)
      {
        if (x == null || y == null)
          return x == y;
        return x.SequenceEqual(y);
      }
    }

    /// <summary>
    /// Sequence points match only when the document id and all four coordinates agree. The same
    /// line and column span in another document does not match.
    /// </summary>
    private struct SequencePointComparer : IEqualityComparer<SequencePoint>
    {
      public bool Equals(SequencePoint x, SequencePoint y)
      {
        return x?.DocumentId == y?.DocumentId && x?.DocumentPosition.StartColumn == y?.DocumentPosition.StartColumn &&
               x?.DocumentPosition.StartLine == y?.DocumentPosition.StartLine &&
               x?.DocumentPosition.EndColumn == y?.DocumentPosition.EndColumn &&
               x?.DocumentPosition.EndLine == y?.DocumentPosition.EndLine;
      }

      public int GetHashCode(SequencePoint obj)
      {
        // The hash chains the document id, then start column, start line, end column and end line,
        // which are the same fields that Equals checks.
        return obj.DocumentId.GetHashCode().AddHash(obj.DocumentPosition.StartColumn)
          .AddHash(obj.DocumentPosition.StartLine).AddHash(obj.DocumentPosition.EndColumn)
          .AddHash(obj.DocumentPosition.EndLine);
      }
    }

    /// <summary>
    /// The three strings are compared with C# string equality, which is ordinal and case-sensitive.
    /// </summary>
    private struct MethodNamePartsComparer : IEqualityComparer<MethodNameParts>
    {
      public bool Equals(MethodNameParts x, MethodNameParts y)
      {
        return x?.Name == y?.Name && x?.NamespaceAndType == y?.NamespaceAndType && x?.Signature == y?.Signature;
      }

      public int GetHashCode(MethodNameParts obj)
      {
        // Each string is hashed with ComputeStringHash, and the results are chained in name,
        // namespace-and-type, signature order.
        return obj.Name.ComputeStringHash().AddHash(obj.NamespaceAndType.ComputeStringHash())
          .AddHash(obj.Signature.ComputeStringHash());
      }
    }

    public ModuleId GetOrCreateModule(Module module)
    {
      return myModuleStorage.GetOrCreateElement(module);
    }

    public Module GetModule(ModuleId moduleId)
    {
      return myModuleStorage.GetElement(moduleId);
    }

    /// <summary>
    /// Method equality uses ids, so the module and the name parts need ids before a Method can be
    /// built and stored here.
    /// </summary>
    public MethodId GetOrCreateMethod(Method module)
    {
      return myMethodStorage.GetOrCreateElement(module);
    }

    public Method GetMethod(MethodId moduleId)
    {
      return myMethodStorage.GetElement(moduleId);
    }

    public DocumentId GetOrCreateDocument(Document module)
    {
      return myDocumentStorage.GetOrCreateElement(module);
    }

    public Document GetDocument(DocumentId moduleId)
    {
      return myDocumentStorage.GetElement(moduleId);
    }

    public SequencePointId GetOrCreateSequencePoint(SequencePoint module)
    {
      return mySequencePointStorage.GetOrCreateElement(module);
    }

    public SequencePoint GetSequencePoint(SequencePointId moduleId)
    {
      return mySequencePointStorage.GetElement(moduleId);
    }

    public MethodNamePartsId GetOrCreateMethodNameParts(MethodNameParts module)
    {
      return myMethodNamePartsStorage.GetOrCreateElement(module);
    }

    public MethodNameParts GetMethodNameParts(MethodNamePartsId moduleId)
    {
      return myMethodNamePartsStorage.GetElement(moduleId);
    }
  }
}
