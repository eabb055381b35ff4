/*
 * Performs the same kind of identifier-to-type-name lookup without an evaluation context; the
 * result may be null.
 */
using JetBrains.Annotations;
using Debugger.Common.CallStacks;

namespace Mono.Debugging.Evaluation.TypeResolution
{
  public interface IExternalTypeResolver {
    [CanBeNull]
    string ResolveType(string identifier, SourceLocation location);
  }
}
