// Stand-in for namespaces of the graph library that parts 027 and 035 import but call none of the members of, so they
// hold no stand-in type.
namespace yWorks.GraphML
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.yFiles.UI.Input.Handles
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.yFiles.UI.Input.Handles.Details
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.yFiles.UI.Labels
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.yFiles.UI.Options
{
  internal static class NamespaceMarker
  {
  }
}
