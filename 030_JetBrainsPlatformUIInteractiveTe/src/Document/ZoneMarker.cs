/*
 * Declares a zone marker for this namespace that requires the document model zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DocumentModel;

namespace JetBrains.Platform.UIInteractive.Text.Document
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDocumentModelZone>
  {
  }
}
