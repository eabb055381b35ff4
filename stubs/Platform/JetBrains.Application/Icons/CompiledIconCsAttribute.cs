// Stand-in for the IDE platform's icons (JetBrains.Application.Icons.CompiledIconsCs.CompiledIconCsAttribute): marks
// a compiled icon class.
using System;

namespace JetBrains.Application.Icons.CompiledIconsCs
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CompiledIconCsAttribute : Attribute
  {
  }
}
