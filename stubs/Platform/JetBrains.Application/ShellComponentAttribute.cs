// Stand-in for the IDE platform's component attributes (JetBrains.Application.ShellComponentAttribute,
// ShellFeaturePartAttribute): mark classes the host creates once per process. Plain markers.
using System;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellFeaturePartAttribute : Attribute
  {
  }
}
