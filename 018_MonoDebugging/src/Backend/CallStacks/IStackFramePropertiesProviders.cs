/*
 * Picks the properties provider for a given frame; the annotation says the result is never null.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface IStackFramePropertiesProviders<in TFrame>
  {
    [NotNull]
    IStackFramePropertiesProvider<TFrame> GetPropertiesProvider(IStackFrame<TFrame> frame);
  }
}
