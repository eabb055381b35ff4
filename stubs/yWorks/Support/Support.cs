// Stand-in for the yFiles support namespaces (yWorks.Support, .Extensions, .Annotations): the nullness annotations;
// the other two hold nothing the code calls.
using System;

namespace yWorks.Support
{
  internal static class NamespaceMarker
  {
  }
}

namespace yWorks.Support.Extensions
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
