using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup.PathMapping
{
  /// <summary>
  /// The folder under which the source files recorded in a snapshot are looked for.
  /// </summary>
  public interface IPathMappingRootProvider
  {
    void RegisterPathMappingRootConsumer(Lifetime lifetime, IPathMappingRootConsumer consumer);
  }

  public interface IPathMappingRootConsumer
  {
    /// <summary>
    /// Null when no mapping applies.
    /// </summary>
    void SetPathMappingRoot(string pathMappingRoot);
  }
}
