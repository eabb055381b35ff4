/*
 * Turns a non-null call stack into a backtrace tree node, and also returns the matching stack
 * trace.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public interface IBacktraceTreeResolver
  {
    BacktraceTree.Node Resolve([NotNull] CallStack callstack, out StackTrace stackTrace);
  }
}
