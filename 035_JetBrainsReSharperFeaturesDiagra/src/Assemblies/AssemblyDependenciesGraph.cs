/*
 * Diagram graph holding assembly nodes and their reference edges.
 */
using JetBrains.Application.UI.Diagramming;

namespace JetBrains.ReSharper.Features.Diagramming.Assemblies
{
  public class AssemblyDependenciesGraph : DiagramGraphBase
  {
  }
}
