using System.Xml;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
  /// <summary>
  /// Saves an architecture graph as XML (an .argr snapshot) and reads it back, unbound.
  /// </summary>
  public interface IGraphPersistence
  {
    IArchitecturePersistentGraph ReadGraphFromXml(XmlDocument document);
    void WriteToXml(FileSystemPath path, IArchitecturePersistentGraph graph);
  }
}
