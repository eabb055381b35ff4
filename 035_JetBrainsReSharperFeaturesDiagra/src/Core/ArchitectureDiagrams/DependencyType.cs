namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// What a project-model edge stands for: a project reference, a package, a reference gone from the
  /// solution, a reference implied by a longer route (transitive), or a reference to another
  /// project's output assembly.
  /// </summary>
  public enum DependencyType
  {
    PROJECT_DEPENDENCY,
    PACKAGE,
    REMOVED,
    Transitive,
    OutputAssemblyReference
  }
}
