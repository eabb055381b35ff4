// Stand-in for the IDE platform's component model (JetBrains.Application.ShellComponentAttribute): marks a class that
// the shell's container creates once, for the shell's lifetime. Plain marker.
using System;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentAttribute : Attribute
  {
  }
}
