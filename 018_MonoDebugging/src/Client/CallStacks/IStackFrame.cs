using System.Collections.Generic;
using Debugger.Common.CallStacks;
using JetBrains.Annotations;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Client.CallStacks
{
  /// <summary>Where a frame's code comes from, by what the debugger knows of its symbols.</summary>
  public enum StackFrameOrigin
  {
    Unknown,
    UserCode,
    External,
    Decompiled,
  }

  public enum StackFrameKind
  {
    Unknown,
    IL,
    Native,
    Internal,
  }

  /// <summary>What the frame properties are computed with.</summary>
  public class FramePropertiesCalculationOptions
  {
    public static readonly FramePropertiesCalculationOptions Default = new FramePropertiesCalculationOptions(false, false);

    public FramePropertiesCalculationOptions(bool canGetDebugInfoFromHost, bool forGetExternalReader)
    {
      CanGetDebugInfoFromHost = canGetDebugInfoFromHost;
      ForGetExternalReader = forGetExternalReader;
    }

    /// <summary>Symbols of modules without their own may be asked from the host (decompiled).</summary>
    public bool CanGetDebugInfoFromHost { get; }

    public bool ForGetExternalReader { get; }
  }

  /// <summary>
  /// A frame as the front end shows it: origin, source location, method, type and kind.
  /// </summary>
  public interface IStackFrameProperties
  {
    StackFrameOrigin FrameOrigin { get; }
    [CanBeNull] SourceLocation SourceLocation { get; }

    /// <summary>The IL offset (managed frames) or native address the frame is at.</summary>
    long Address { get; }

    [CanBeNull] string DisplayName { get; }
    bool IsAsync { get; }
    bool IsHidden { get; }
    bool HasDebugInfo { get; }
    [CanBeNull] string FullTypeName { get; }
    [CanBeNull] string MethodName { get; }
    [CanBeNull] string TypeName { get; }
    [CanBeNull] string Namespace { get; }
    StackFrameKind Kind { get; }
    bool IsManaged { get; }
    uint MethodToken { get; }
  }

  public class StackFrameProperties : IStackFrameProperties
  {
    public StackFrameProperties(StackFrameOrigin frameOrigin, [CanBeNull] SourceLocation sourceLocation, long address, [CanBeNull] string displayName,
      bool isAsync, bool isHidden, bool hasDebugInfo, [CanBeNull] string fullTypeName, [CanBeNull] string methodName, [CanBeNull] string typeName,
      [CanBeNull] string ns, StackFrameKind kind, bool isManaged, uint methodToken)
    {
      FrameOrigin = frameOrigin;
      SourceLocation = sourceLocation;
      Address = address;
      DisplayName = displayName;
      IsAsync = isAsync;
      IsHidden = isHidden;
      HasDebugInfo = hasDebugInfo;
      FullTypeName = fullTypeName;
      MethodName = methodName;
      TypeName = typeName;
      Namespace = ns;
      Kind = kind;
      IsManaged = isManaged;
      MethodToken = methodToken;
    }

    public StackFrameOrigin FrameOrigin { get; }
    public SourceLocation SourceLocation { get; }
    public long Address { get; }
    public string DisplayName { get; }
    public bool IsAsync { get; }
    public bool IsHidden { get; }
    public bool HasDebugInfo { get; }
    public string FullTypeName { get; }
    public string MethodName { get; }
    public string TypeName { get; }
    public string Namespace { get; }
    public StackFrameKind Kind { get; }
    public bool IsManaged { get; }
    public uint MethodToken { get; }
  }

  /// <summary>
  /// One frame of a call stack: its properties and the values in it (locals, parameters, this, the exception).
  /// </summary>
  public interface IStackFrame
  {
    int Index { get; }
    [CanBeNull] IStackFrameProperties Properties { get; }
    [NotNull] IDebuggerSession DebuggerSession { get; }
    bool HasDebugInfo { get; }
    ObjectValue GetExpressionValue([NotNull] string expression, [NotNull] IEvaluationOptions options);
    ObjectValue[] GetAllLocals([NotNull] IEvaluationOptions options);
    ObjectValue[] GetLocalVariables([NotNull] IEvaluationOptions options);
    ObjectValue[] GetParameters([NotNull] IEvaluationOptions options);
    [CanBeNull] ObjectValue GetThisReference([NotNull] IEvaluationOptions options);
    [CanBeNull] ExceptionInfo GetException([NotNull] IEvaluationOptions options);
  }

  public interface ICallStack
  {
    IReadOnlyList<IStackFrame> Frames { get; }
    [CanBeNull] IStackFrame TopFrame { get; }
    IReadOnlyList<IStackFrame> AsyncFrames { get; }
    int FrameCount { get; }
  }
}
