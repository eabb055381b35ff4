/*
 * Selects the values provider for a frame; the annotation says it never returns null.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface IStackFrameValuesProviders<in TFrame>
  {
    [NotNull]
    IStackFrameValuesProvider<TFrame> GetValuesProvider(IStackFrame<TFrame> frame);
  }
}
