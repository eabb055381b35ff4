// Stand-in for the IDE back end (namespace JetBrains.ReSharper.Host.Features.ProjectModel): files import it without calling
// anything from it here.
namespace JetBrains.ReSharper.Host.Features.ProjectModel
{
  internal static class NamespaceMarker
  {
  }
}
