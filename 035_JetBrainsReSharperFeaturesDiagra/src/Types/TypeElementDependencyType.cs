namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// How one type depends on another: it inherits it, holds it in a field, takes it in a
  /// constructor, returns it, or uses it otherwise.
  /// </summary>
  public enum TypeElementDependencyType
  {
    Inheritance,
    Aggregation,
    Injection,
    ReturnType,
    Usages
  }
}
