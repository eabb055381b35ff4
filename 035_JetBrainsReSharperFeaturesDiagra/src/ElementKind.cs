namespace JetBrains.ReSharper.Features.Diagramming
{
  /// <summary>
  /// How an element stands against the solution it was last bound to: present in both, new in the
  /// solution, or gone from it. The code names the values in two spellings; each pair is one value.
  /// </summary>
  public enum ElementKind
  {
    ALIVE = 0,
    Alive = ALIVE,
    NEW = 1,
    New = NEW,
    REMOVED = 2,
    Removed = REMOVED
  }
}
