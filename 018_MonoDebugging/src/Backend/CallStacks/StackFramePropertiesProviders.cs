/*
 * For a stack frame, returns the first injected properties provider that accepts it, in the order
 * the providers are enumerated. If none accepts the frame, it returns a shared fallback that
 * accepts every frame and gives null properties, so callers always receive a provider and never
 * null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.CallStacks
{
  /// <summary>
  /// The session's frame properties providers: for a frame, the first that applies; a frame none applies to has no
  /// properties.
  /// </summary>
  [DebuggerSessionComponent]
  internal class StackFramePropertiesProviders<TFrame> : IStackFramePropertiesProviders<TFrame>
  {
    /// <summary>
    /// The fallback keeps no state, so one instance per closed generic type serves every call and
    /// every session.
    /// </summary>
    private static readonly NoPropertiesProvider ourNoProperties = new NoPropertiesProvider();
    private readonly IEnumerable<IStackFramePropertiesProvider<TFrame>> myProviders;

    public StackFramePropertiesProviders([NotNull] IEnumerable<IStackFramePropertiesProvider<TFrame>> providers)
    {
      myProviders = providers;
    }

    public IStackFramePropertiesProvider<TFrame> GetPropertiesProvider(IStackFrame<TFrame> frame)
    {
      foreach (var provider in myProviders)
      {
        if (provider.IsApplicable(frame))
          return provider;
      }
      // Reached when the enumeration is empty or no provider accepts the frame.
      return ourNoProperties;
    }

    private sealed class NoPropertiesProvider : IStackFramePropertiesProvider<TFrame>
    {
      public bool IsApplicable(IStackFrame<TFrame> frame) => true;
      public IStackFrameProperties GetFrameProperties(IStackFrame<TFrame> frame, FramePropertiesCalculationOptions options) => null;
    }
  }
}
