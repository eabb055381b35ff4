using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal.Storage
{
  public interface IMetadataStorage
  {
    /// <summary>
    /// GetOrCreate methods return the existing id for an equal entry, so repeated loads don't
    /// duplicate rows.
    /// </summary>
    ModuleId GetOrCreateModule(Module module);
    Module   GetModule(ModuleId moduleId);
    
    // Stacktrace links Methods with identical names.
    // So Methods maps symbols' name hashes to real names.
    MethodId GetOrCreateMethod(Method method);
    Method  GetMethod(MethodId methodId);

    DocumentId GetOrCreateDocument(Document document);
    Document   GetDocument(DocumentId documentId);

    SequencePointId GetOrCreateSequencePoint(SequencePoint sequencePoint);
    SequencePoint   GetSequencePoint(SequencePointId sequencePointId);

    MethodNamePartsId GetOrCreateMethodNameParts(MethodNameParts dalMethodNameParts);
    /// <summary>
    /// The parameter is a MethodNamePartsId despite its name.
    /// </summary>
    MethodNameParts   GetMethodNameParts(MethodNamePartsId moduleId);
  }
}
