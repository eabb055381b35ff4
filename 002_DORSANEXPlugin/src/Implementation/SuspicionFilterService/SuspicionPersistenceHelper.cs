/*
 * Writes a suspicion and everything it refers to into the suspicion and metadata storages,
 * bottom-up. For each frame, the module, method name parts, method and sequence point are stored
 * first, then the frame itself, then the stack trace built from the frame ids, then the
 * suspicion's own name parts, and last the suspicion. Each storage call returns an id that is
 * written back onto the model object, so later steps read ids set by earlier ones, such as
 * StackTrace.Id and MethodNameParts.Id. CreateSuspicion is the only call that does not look for an
 * existing entry.
 */
using System.Linq;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.SuspicionFilterService
{
  /// <summary>
  /// Stores a suspicion with everything it points to, and sets the ids the storages hand out on the
  /// model objects. Equal metadata, frames and traces get the ids they already have.
  /// </summary>
  public class SuspicionPersistenceHelper
  {
    private readonly SessionId mySessionId;
    private readonly ISuspicionStorage mySuspicionStorage;
    private readonly IMetadataStorage myMetadataStorage;

    public SuspicionPersistenceHelper(SessionId sessionId, [NotNull] ISuspicionStorage suspicionStorage,
      [NotNull] IMetadataStorage metadataStorage)
    {
      mySessionId = sessionId;
      mySuspicionStorage = suspicionStorage;
      myMetadataStorage = metadataStorage;
    }

    public void PersistSuspicion([NotNull] Suspicion suspicion)
    {
      // Frame order is kept, and null frames contribute default ids, so the stored trace keeps
      // their positions.
      var stackFrameIds = suspicion.StackTrace.StackFrames.Select(PersistStackFrame).ToArray();
      suspicion.StackTrace.Id = mySuspicionStorage.GetOrCreateStackTrace(new Dal.StackTrace(stackFrameIds));

      // Must run before CreateSuspicion, which reads MethodNameParts.Id.
      PersistMethodNameParts(suspicion.MethodNameParts);
      suspicion.Id = mySuspicionStorage.CreateSuspicion(new Dal.Suspicion(mySessionId, suspicion.StackTrace.Id,
        suspicion.IssueType, suspicion.AllocatedTypeName, suspicion.MethodNameParts.Id, suspicion.TotalAmount));
    }

    /// <summary>
    /// A frame whose address resolved to no method is stored as the default id.
    /// </summary>
    private StackFrameId PersistStackFrame([CanBeNull] StackFrame stackFrame)
    {
      if (stackFrame == null)
        return default(StackFrameId);

      var methodId = PersistMethod(stackFrame.Method);
      // A frame without a sequence point stores the default sequence point id.
      var sequencePointId = stackFrame.SequencePoint == null
        ? default(SequencePointId)
        : PersistSequencePoint(stackFrame.SequencePoint);
      return stackFrame.Id = mySuspicionStorage.GetOrCreateStackFrame(new Dal.StackFrame(methodId, sequencePointId));
    }

    private MethodId PersistMethod(Method method)
    {
      var module = method.Module;
      // Modules are looked up by MVID and path. The id is set on the model module, which its
      // methods share.
      module.Id = myMetadataStorage.GetOrCreateModule(new Dal.Module(module.MVID, module.Path));
      PersistMethodNameParts(method.NameParts);
      method.Id = myMetadataStorage.GetOrCreateMethod(new Dal.Method(method.NameParts.Id, module.Id));
      // IsPersisted is set only after the method's id has been assigned.
      method.IsPersisted = true;
      return method.Id;
    }

    private void PersistMethodNameParts(MethodNameParts nameParts)
    {
      nameParts.Id = myMetadataStorage.GetOrCreateMethodNameParts(
        new Dal.MethodNameParts(nameParts.NamespaceAndType, nameParts.Name, nameParts.Signature));
    }

    private SequencePointId PersistSequencePoint(SequencePoint sequencePoint)
    {
      var document = sequencePoint.Document;
      // The document is stored first because the sequence point entry carries its id.
      document.Id = myMetadataStorage.GetOrCreateDocument(new Dal.Document(document.Path, document.ChecksumAlgorithmId, document.Checksum));
      return sequencePoint.Id = myMetadataStorage.GetOrCreateSequencePoint(new Dal.SequencePoint(sequencePoint.DocumentPosition, document.Id));
    }
  }
}
