/*
 * A named node in a tree that links upward through ParentSource.
 */
namespace Mono.Debugging.Backend
{
  public interface IDebuggerHierarchicalObject
  {
    IDebuggerHierarchicalObject ParentSource { get; }
    string Name { get; }
  }
}
