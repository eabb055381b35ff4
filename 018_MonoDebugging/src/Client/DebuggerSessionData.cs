using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Backend;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// The stack of a stopped thread as the front end shows it.
  /// </summary>
  public class Backtrace
  {
    public Backtrace([NotNull] CallStacks.ICallStack callStack)
    {
      CallStack = callStack;
    }

    [NotNull] public CallStacks.ICallStack CallStack { get; }
    public int FrameCount => CallStack.FrameCount;
    public CallStacks.IStackFrame GetFrame(int index) => CallStack.Frames[index];
  }

  /// <summary>
  /// The exception a frame is handling: its type, message and the value itself.
  /// </summary>
  public class ExceptionInfo
  {
    public ExceptionInfo([NotNull] ObjectValue exception)
    {
      Exception = exception;
    }

    [NotNull] public ObjectValue Exception { get; }
    public string Type => Exception.TypeName;
    public string Message => Exception.GetChild("Message")?.Value;
    [CanBeNull] public ExceptionInfo InnerException => Exception.GetChild("InnerException") is ObjectValue inner && !inner.IsNull ? new ExceptionInfo(inner) : null;
  }

  /// <summary>
  /// One call on the current line that "step into" can go to.
  /// </summary>
  public class SmartStepIntoElement
  {
    public SmartStepIntoElement([NotNull] string identifier, uint methodToken, int ilOffset, CallType callType = CallType.Normal)
    {
      Identifier = identifier;
      MethodToken = methodToken;
      ILOffset = ilOffset;
      CallType = callType;
      Presentation = identifier;
    }

    /// <summary>The method's metadata name, matched with the call sites found in the source.</summary>
    [NotNull] public string Identifier { get; }
    public uint MethodToken { get; }
    public int ILOffset { get; }
    public int Offset => ILOffset;
    public CallType CallType { get; }
    [NotNull] public string Presentation { get; set; }
    public int DocumentStartOffset { get; set; } = -1;
    public int DocumentEndOffset { get; set; } = -1;
    public override string ToString() => Presentation;
  }

  public class SmartStepIntoInfo
  {
    /// <param name="currentIndex">The call the line is at (the default choice); may be Elements.Count when all are
    /// behind.</param>
    /// <param name="selectedIndex">The call the user picked; -1 while none is.</param>
    public SmartStepIntoInfo(int currentIndex, int selectedIndex, [NotNull] List<SmartStepIntoElement> elements, uint methodToken, uint endOffset)
    {
      CurrentIndex = currentIndex;
      SelectedIndex = selectedIndex;
      Elements = elements;
      MethodToken = methodToken;
      EndOffset = endOffset;
    }

    public int CurrentIndex { get; }
    public int SelectedIndex { get; set; }
    [NotNull] public List<SmartStepIntoElement> Elements { get; }

    /// <summary>The method the smart step starts in.</summary>
    public uint MethodToken { get; }

    /// <summary>The IL offset where the line's code ends in that method.</summary>
    public uint EndOffset { get; }

    [CanBeNull] public SmartStepIntoElement Current => CurrentIndex >= 0 && CurrentIndex < Elements.Count ? Elements[CurrentIndex] : null;

    /// <summary>The call to step into: the selected one, else the current one.</summary>
    [CanBeNull] public SmartStepIntoElement Target =>
      SelectedIndex >= 0 && SelectedIndex < Elements.Count ? Elements[SelectedIndex] : Current;
  }

  /// <summary>
  /// How many objects of one class the managed heap holds and their total size.
  /// </summary>
  public class ManagedHeapClassInfo
  {
    public ManagedHeapClassInfo([NotNull] string className, long count, long size)
    {
      ClassName = className;
      Count = count;
      Size = size;
    }

    [NotNull] public string ClassName { get; }
    public long Count { get; }
    public long Size { get; }
  }

  /// <summary>
  /// Tells whether a source file on disk is the one the symbols were built from, by the checksum the symbols keep.
  /// The runtime may store a checksum with a prefix, so each algorithm has a function that strips it.
  /// </summary>
  public class SourceHashChecker
  {
    private readonly ILogger myLogger;
    private readonly IDictionary<string, Func<byte[], byte[]>> myChecksumNormalizers;

    public SourceHashChecker([NotNull] ILogger logger, [NotNull] IDictionary<string, Func<byte[], byte[]>> checksumNormalizers)
    {
      myLogger = logger;
      myChecksumNormalizers = checksumNormalizers;
    }

    /// <summary>True when the file's hash equals the checksum; an unknown algorithm or a missing file gives false.</summary>
    public bool CheckHash([NotNull] string filePath, [NotNull] string algorithmName, [NotNull] byte[] checksum)
    {
      try
      {
        if (!myChecksumNormalizers.TryGetValue(algorithmName, out var normalize) || !File.Exists(filePath))
          return false;
        using (var algorithm = HashAlgorithm.Create(algorithmName))
        using (var stream = File.OpenRead(filePath))
          return algorithm != null && algorithm.ComputeHash(stream).SequenceEqual(normalize(checksum));
      }
      catch (Exception e)
      {
        myLogger.Warn(e, $"Failed to check the hash of {filePath}");
        return false;
      }
    }

    /// <summary>
    /// True when the file's hash by an algorithm whose hash has the checksum's length (MD5, SHA1, SHA256) equals it.
    /// </summary>
    public bool CheckHash([NotNull] FileSystemPath file, [NotNull] byte[] checksum)
    {
      foreach (var algorithmName in myChecksumNormalizers.Keys)
      {
        using (var algorithm = HashAlgorithm.Create(algorithmName))
        {
          if (algorithm == null || algorithm.HashSize / 8 != checksum.Length) continue;
        }
        if (CheckHash(file.FullPath, algorithmName, checksum)) return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Names that the user gives to objects ($1, $2...) so expressions can refer to them later.
  /// </summary>
  public interface IObjectIdManager
  {
    bool CanMakeObjectIds { get; }
    [CanBeNull] string MakeObjectId([NotNull] ObjectValue value, [NotNull] string label);
    void RemoveObjectId([NotNull] ObjectValue value);
    [CanBeNull] string GetObjectId([NotNull] ObjectValue value);
    void RefreshHandles();
  }

  public interface IFileExistenceCache
  {
    FileSystemPath.Existence Exists([NotNull] FileSystemPath path);
  }

  /// <summary>Turns a path as the symbols or the debuggee give it into a path of this machine.</summary>
  public interface IDebugPathConverter
  {
    [NotNull] FileSystemPath Convert([NotNull] string path);
  }

  /// <summary>A named value of an enum type.</summary>
  public class EnumMember
  {
    public EnumMember([NotNull] string name, long value)
    {
      Name = name;
      Value = value;
    }

    [NotNull] public string Name { get; }
    public long Value { get; }
  }

  /// <summary>What a type's debugger attributes say about showing its values.</summary>
  public class TypeDisplayData
  {
    public static readonly TypeDisplayData Default = new TypeDisplayData(null, null, null, null, false, null);

    public TypeDisplayData([CanBeNull] string proxyType, [CanBeNull] string valueDisplayString, [CanBeNull] string typeDisplayString,
      [CanBeNull] string nameDisplayString, bool isCompilerGenerated, [CanBeNull] Dictionary<string, System.Diagnostics.DebuggerBrowsableState> memberData)
    {
      ProxyType = proxyType;
      ValueDisplayString = valueDisplayString;
      TypeDisplayString = typeDisplayString;
      NameDisplayString = nameDisplayString;
      IsCompilerGenerated = isCompilerGenerated;
      MemberData = memberData;
    }

    [CanBeNull] public string ProxyType { get; }
    [CanBeNull] public string ValueDisplayString { get; }
    [CanBeNull] public string TypeDisplayString { get; }
    [CanBeNull] public string NameDisplayString { get; }
    public bool IsCompilerGenerated { get; }
    [CanBeNull] public Dictionary<string, System.Diagnostics.DebuggerBrowsableState> MemberData { get; }
  }
}
