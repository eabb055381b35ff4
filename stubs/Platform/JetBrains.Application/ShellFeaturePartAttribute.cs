// Stand-in for the IDE platform's component model (JetBrains.Application.ShellFeaturePartAttribute): marks a part of a
// feature that the shell's container makes. A plain marker.
using System;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellFeaturePartAttribute : Attribute
  {
  }
}
