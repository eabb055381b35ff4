// Stand-in for the yFiles support namespaces (yWorks.Support, .Annotations): the nullness annotations; yWorks.Support
// holds nothing the code calls.
using System;

namespace yWorks.Support
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.Support.Annotations
{
  [AttributeUsage(AttributeTargets.All)]
  public sealed class CanBeNullAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class NotNullAttribute : Attribute
  {
  }
}
