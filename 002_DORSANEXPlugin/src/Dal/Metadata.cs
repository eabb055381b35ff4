/*
 * Three immutable metadata records that point to each other by id. A method pairs a name-parts id
 * with a module id. A module holds an MVID and a file path. A sequence point ties a document
 * position to a document id.
 */
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;

namespace DORSANEX.Plugin.Dal
{
  public class Method
  {
    public Method(MethodNamePartsId namePartsId, ModuleId moduleId)
    {
      NamePartsId = namePartsId;
      ModuleId = moduleId;
    }

    public MethodNamePartsId NamePartsId { get; }
    public ModuleId ModuleId { get; }
  }

  public class Module
  {
    public Module(System.Guid mvid, FileSystemPath path)
    {
      MVID = mvid;
      Path = path;
    }

    public System.Guid MVID { get; }
    public FileSystemPath Path { get; }
  }

  public class SequencePoint
  {
    public SequencePoint(Model.DocumentPosition documentPosition, DocumentId documentId)
    {
      DocumentPosition = documentPosition;
      DocumentId = documentId;
    }

    public DocumentId DocumentId { get; }
    public Model.DocumentPosition DocumentPosition { get; }
  }
}
