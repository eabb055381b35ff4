using JetBrains.Annotations;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation.TypeResolution
{
  /// <summary>
  /// Same nullable result as the evaluator resolver, but needs no evaluation context.
  /// </summary>
  public interface IExternalTypeResolver {
    [CanBeNull]
    string ResolveType(string identifier, SourceLocation location);
  }
}
