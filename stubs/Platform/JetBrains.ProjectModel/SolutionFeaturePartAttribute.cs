// Stand-in for the IDE platform's component model (JetBrains.ProjectModel.SolutionFeaturePartAttribute): marks a part
// of a feature that the solution's container makes. A plain marker.
using System;

namespace JetBrains.ProjectModel
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SolutionFeaturePartAttribute : Attribute
  {
  }
}
