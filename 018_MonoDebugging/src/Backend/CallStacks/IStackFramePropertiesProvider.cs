/*
 * Computes properties for a frame. IsApplicable says whether this provider handles the frame, and
 * GetFrameProperties may return null.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface IStackFramePropertiesProvider<in TFrame>
  {
    bool IsApplicable([NotNull] IStackFrame<TFrame> frame);

    [CanBeNull]
    IStackFrameProperties GetFrameProperties([NotNull] IStackFrame<TFrame> frame, [NotNull] FramePropertiesCalculationOptions options);
  }
}
