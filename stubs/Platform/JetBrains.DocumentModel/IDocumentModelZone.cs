// Stand-in for the IDE platform's document-model zone (JetBrains.DocumentModel). Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.DocumentModel
{
  public interface IDocumentModelZone : IZone
  {
  }
}
