using System;
using System.Runtime.CompilerServices;
using Debugger.Common.CallStacks;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Where a frame is in its source, as the symbols say (the runtime's line tables may differ from the PDB's). The
  /// wire client's locations can't be changed, so a frame's corrected location is kept beside it.
  /// </summary>
  public class FrameLocation
  {
    public FrameLocation([NotNull] VirtualMachine vm, [NotNull] MethodMirror method, long nativeOffset, int ilOffset, [CanBeNull] ISymbolUrl sourceFile,
      int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, [CanBeNull] byte[] sourceFileHash)
    {
      SourceFile = sourceFile;
      LineNumber = lineNumber;
      ColumnNumber = columnNumber;
      EndLineNumber = endLineNumber;
      EndColumnNumber = endColumnNumber;
    }

    [CanBeNull] public ISymbolUrl SourceFile { get; }
    public int LineNumber { get; }
    public int ColumnNumber { get; }
    public int EndLineNumber { get; }
    public int EndColumnNumber { get; }
  }

  /// <summary>
  /// What the frame presentation asks of a soft-debugger frame: its source location, names, kind and origin.
  /// </summary>
  public static class SoftStackFrameUtil
  {
    /// <summary>The line the runtime gives for code hidden from the debugger.</summary>
    public const int HiddenLine = 0xfeefee;

    private static readonly ConditionalWeakTable<StackFrame, FrameLocation> ourLocations = new ConditionalWeakTable<StackFrame, FrameLocation>();

    /// <summary>Keeps the location the symbols give for the frame.</summary>
    public static void SetLocation([NotNull] this StackFrame frame, [NotNull] FrameLocation location)
    {
      ourLocations.Remove(frame);
      ourLocations.Add(frame, location);
    }

    [CanBeNull]
    public static FrameLocation TryGetLocation([NotNull] this StackFrame frame) => ourLocations.TryGetValue(frame, out var location) ? location : null;

    /// <summary>The frame's source file: the corrected one where the symbols gave it, else the runtime's.</summary>
    [CanBeNull]
    public static ISymbolUrl GetSymbolUrl([NotNull] this StackFrame frame)
    {
      var location = frame.TryGetLocation();
      if (location?.SourceFile != null)
        return location.SourceFile;
      var fileName = frame.FileName;
      return string.IsNullOrEmpty(fileName) ? null : new SymbolUrl(fileName);
    }

    /// <summary>
    /// The source position of the frame; with <paramref name="useCorrectedLocation"/>, the one the symbols gave
    /// (<see cref="SetLocation"/>) where there is one.
    /// </summary>
    [CanBeNull]
    public static SourceLocation GetSourceLocation([NotNull] this StackFrame frame, [NotNull] SoftDebuggerSession session, bool useCorrectedLocation)
    {
      var methodName = frame.Method?.Name;
      var corrected = useCorrectedLocation ? frame.TryGetLocation() : null;
      if (corrected != null)
      {
        var url = corrected.SourceFile == null ? null : session.PathResolutionManager.ToManagedSymbolUrl(corrected.SourceFile);
        return new SourceLocation(methodName, url, corrected.LineNumber, corrected.ColumnNumber, corrected.EndLineNumber, corrected.EndColumnNumber);
      }

      var fileName = frame.FileName;
      var symbolUrl = string.IsNullOrEmpty(fileName) ? null : session.PathResolutionManager.ToManagedSymbolUrl(new SymbolUrl(fileName));
      return new SourceLocation(methodName, symbolUrl, frame.LineNumber, frame.ColumnNumber, frame.EndLineNumber, frame.EndColumnNumber);
    }

    /// <summary>The language of the frame's source, by the file's extension; null without a source.</summary>
    [CanBeNull]
    public static string GetLanguage([NotNull] this StackFrame frame)
    {
      var fileName = frame.GetSymbolUrl()?.OriginUrl;
      if (string.IsNullOrEmpty(fileName))
        return null;
      if (fileName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
        return "C#";
      if (fileName.EndsWith(".vb", StringComparison.OrdinalIgnoreCase))
        return "VB.NET";
      if (fileName.EndsWith(".fs", StringComparison.OrdinalIgnoreCase))
        return "F#";
      return null;
    }

    /// <summary>Code the compiler hid from the debugger (its sequence point has the hidden line).</summary>
    public static bool IsHidden([NotNull] this StackFrame frame) => (frame.TryGetLocation()?.LineNumber ?? frame.LineNumber) == HiddenLine;

    public static bool HasDebugInfo([NotNull] this StackFrame frame) => frame.Method != null && !frame.GetSymbolUrl().IsNullOrEmpty();

    [CanBeNull] public static string TryGetTypeFQN([NotNull] this StackFrame frame) => frame.Method?.DeclaringType?.FullName;

    [CanBeNull] public static string TryGetTypeName([NotNull] this StackFrame frame) => frame.Method?.DeclaringType?.Name;

    [CanBeNull] public static string TryGetNamespace([NotNull] this StackFrame frame) => frame.Method?.DeclaringType?.Namespace;

    /// <summary>The method's name, with its type arguments where it is a generic instantiation ("Select&lt;Int32, String&gt;").</summary>
    [NotNull]
    public static string GetPresentationMethodName([NotNull] this StackFrame frame, [NotNull] SoftDebuggerSession session)
    {
      var method = frame.Method;
      if (method == null)
        return "[External Code]";
      if (!method.IsGenericMethod || !session.VirtualMachine.Version.AtLeast(2, 12))
        return method.Name;
      return method.Name + "<" + string.Join(", ", Array.ConvertAll(method.GetGenericArguments(), x => x.Name)) + ">";
    }

    public static StackFrameKind GetKind([NotNull] this StackFrame frame)
    {
      if (frame.IsNativeTransition)
        return StackFrameKind.Native;
      return frame.Method == null ? StackFrameKind.Unknown : StackFrameKind.IL;
    }

    public static ExternalCodeInfo GetExternalCodeInfo([NotNull] this StackFrame frame, [NotNull] SoftDebuggerSession session) =>
      session.ExternalCodeInfoProvider?.GetFrameInfo(frame) ?? ExternalCodeInfo.Unsure;

    /// <summary>
    /// Lets the frame show symbols the host gives (decompiled sources) where its module has none: its properties are
    /// computed with them, which keeps the location they give beside the frame.
    /// </summary>
    public static void AllowDecompilation([NotNull] this IStackFrame frame)
    {
      if (frame is StackFrameBase<StackFrame> softFrame)
        softFrame.GetProperties(new FramePropertiesCalculationOptions(true, false));
    }

    /// <summary>The session's thread object for the runtime's thread.</summary>
    [NotNull]
    public static IThread<ThreadMirror> GetDebuggerThread([NotNull] this ThreadMirror thread, [NotNull] SoftDebuggerSession session) =>
      session.ThreadsManager.GetThread(thread);
  }
}
