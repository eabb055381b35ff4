/*
 * Gives lazy views of one thread's call stack: the raw frames from the enumerator, a StackFrame
 * per raw frame, and the async frames the provider derives from those StackFrames. Each view is a
 * value the session creates from a factory, and the factories chain, since Frames reads the raw
 * frames and AsyncFrames reads Frames. Non-generic interface members forward to the generic ones.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Backend.CallStacks
{
  public class CallStack<TThread, TFrame> : ICallStack<TFrame>
  {
    private readonly IStackFramePropertiesProviders<TFrame> myFramePropertiesProviders;
    private readonly IStackFrameValuesProviders<TFrame> myValuesProviders;
    private readonly IDebuggerSessionInternal mySession;
    private readonly TimestampedValue<IReadOnlyList<TFrame>> myPhysicalFrames;
    private readonly TimestampedValue<List<StackFrame<TFrame>>> myFrames;
    private readonly TimestampedValue<List<IStackFrame<TFrame>>> myAsyncFrames;
    private readonly IAsyncFramesProvider<TFrame> myAsyncFramesProvider;

    public CallStack(
      Backend.Threads.IThread<TThread> thread,
      ICallStackEnumerator<TThread, TFrame> callStackEnumerator,
      IStackFramePropertiesProviders<TFrame> framePropertiesProviders,
      IStackFrameValuesProviders<TFrame> valuesProviders,
      IAsyncFramesProvider<TFrame> asyncFramesProvider,
      IDebuggerSessionInternal session)
    {
      myFramePropertiesProviders = framePropertiesProviders;
      myValuesProviders = valuesProviders;
      mySession = session;
      
      myPhysicalFrames = session.CreateTimestampedValue(() => callStackEnumerator.EnumerateFrames(thread.Thread));
      myFrames = session.CreateTimestampedValue(() => GetFrames().ToList());
      myAsyncFrames = session.CreateTimestampedValue(() => GetAsyncFrames().ToList());
      myAsyncFramesProvider = asyncFramesProvider;
    }

    public IReadOnlyList<TFrame> RawFrames => myPhysicalFrames.Value;

    public IReadOnlyList<IStackFrame<TFrame>> AsyncFrames => myAsyncFrames.Value;

    /// <summary>
    /// Null when the stack has no frames.
    /// </summary>
    public IStackFrame<TFrame> TopFrame => Frames.FirstOrDefault();
    /// <summary>
    /// Counts raw frames without building StackFrame objects.
    /// </summary>
    public int FrameCount => myPhysicalFrames.Value.Count;

    public IReadOnlyList<IStackFrame<TFrame>> Frames => myFrames.Value;

    private IEnumerable<StackFrame<TFrame>> GetFrames()
    {
      // The cookie ties the loop to the session's cancellation; ToList in the factory runs the
      // whole loop inside it, so a cancel throws instead of leaving a short list.
      using (var cookie = mySession.OperationsController.GetCancellationCookie("Get frames"))
      {
        for (int i = 0; i < myPhysicalFrames.Value.Count; i++)
        {
          cookie.Token.ThrowIfCancellationRequested();
          // A frame stores only this stack and its index, and reads its raw frame back from here
          // on demand.
          var frame = new StackFrame<TFrame>(this, i, myFramePropertiesProviders, myValuesProviders, mySession);
          yield return frame;
        }
      }
    }

    private IEnumerable<IStackFrame<TFrame>> GetAsyncFrames()
    {
      using (var cookie = mySession.OperationsController.GetCancellationCookie("Get async frames"))
      {
        // Async frames are built from Frames, so asking for them also builds the physical frame
        // list.
        foreach (var awaitStackFrame in myAsyncFramesProvider.GetAsyncFrames(myFrames.Value, cookie.Token))
        {
          cookie.Token.ThrowIfCancellationRequested();
          yield return awaitStackFrame;
        }
      }
    }
    
    IReadOnlyList<IStackFrame> ICallStack.Frames { get => Frames; }

    IStackFrame ICallStack.TopFrame { get => TopFrame; }

    IReadOnlyList<IStackFrame> ICallStack.AsyncFrames { get => AsyncFrames; }
  }
}
