// Stand-in for the IDE platform's zones (JetBrains.Application.Environment.ZoneActivatorAttribute): marks a class that
// switches zones on; the shell asks it for each zone it names with IActivate. Plain marker.
using System;

namespace JetBrains.Application.Environment
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ZoneActivatorAttribute : Attribute
  {
  }
}
