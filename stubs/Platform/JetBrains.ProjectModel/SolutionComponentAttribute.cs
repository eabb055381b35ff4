// Stand-in for the IDE platform's component attribute (JetBrains.ProjectModel.SolutionComponentAttribute): marks a
// class that the host creates once per open solution. Plain marker.
using System;

namespace JetBrains.ProjectModel
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SolutionComponentAttribute : Attribute
  {
  }
}
