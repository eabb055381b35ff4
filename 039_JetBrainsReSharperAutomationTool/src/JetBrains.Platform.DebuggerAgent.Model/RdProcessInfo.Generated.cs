/*
 * Describes the machine's processes for the protocol as three kinds that share a base holding the
 * process id and name. The base's Read and Write use polymorphic serialization, so a list of
 * processes can mix kinds and each element arrives as its own class. Each kind's own Read and
 * Write handle its fields in a fixed order, with its own fields first and the inherited pid and
 * name last. The runtimes inside a process are in turn sent as a list of polymorphic
 * ProcessRuntimeInformation values. Equality compares every field, list contents included and in
 * order, and hashing folds the same fields in with the multiplier 31.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.Platform.DebuggerAgent.Model
{
  /// <summary>
  /// <p>One process of the machine, as the attach-to-process dialog lists it; the kinds below add what the worker
  /// could read of it. It travels by the type id of its kind.</p>
  /// </summary>
  public abstract class RdProcessInfoBase
  {
    /// <summary>
    /// Pid is not checked, so any int is accepted, zero and negative values included.
    /// </summary>
    public int Pid { get; private set; }
    [NotNull] public string ProcessName { get; private set; }

    /// <summary>
    /// Only the kinds below construct a base; processName must be non-null, and every kind relies
    /// on that in its Equals and GetHashCode.
    /// </summary>
    protected RdProcessInfoBase(int pid, [NotNull] string processName)
    {
      if (processName == null) throw new ArgumentNullException("processName");
      Pid = pid;
      ProcessName = processName;
    }

    /// <summary>
    /// Writing through this pair records which kind the value is, so the reading side can hand the
    /// rest of the stream to that kind's own Read.
    /// </summary>
    public static CtxReadDelegate<RdProcessInfoBase> Read = Polymorphic<RdProcessInfoBase>.Read;
    public static CtxWriteDelegate<RdProcessInfoBase> Write = Polymorphic<RdProcessInfoBase>.Write;
  }


  /// <summary>
  /// <p>A process on Linux or macOS: its command line and the .NET runtimes found in it.</p>
  /// </summary>
  public class GenericProcessInfo : RdProcessInfoBase, IPrintable, IEquatable<GenericProcessInfo>
  {
    [NotNull] public string CommandLine { get; private set; }
    /// <summary>
    /// The list passed to the constructor is kept as is, not copied, so later changes to that list
    /// show up here and in Equals and GetHashCode.
    /// </summary>
    [NotNull] public List<ProcessRuntimeInformation> Runtimes { get; private set; }

    /// <summary>
    /// Takes its own fields first and the base's pid and name last, which is the same order Read
    /// and Write use.
    /// </summary>
    public GenericProcessInfo([NotNull] string commandLine, [NotNull] List<ProcessRuntimeInformation> runtimes, int pid, [NotNull] string processName) : base(pid, processName)
    {
      if (commandLine == null) throw new ArgumentNullException("commandLine");
      if (runtimes == null) throw new ArgumentNullException("runtimes");
      CommandLine = commandLine;
      Runtimes = runtimes;
    }

    public void Deconstruct([NotNull] out string commandLine, [NotNull] out List<ProcessRuntimeInformation> runtimes, out int pid, [NotNull] out string processName)
    {
      commandLine = CommandLine;
      runtimes = Runtimes;
      pid = Pid;
      processName = ProcessName;
    }

    /// <summary>
    /// Wire order is command line, runtimes, pid, process name; the fields carry no names, so Write
    /// must keep exactly this order or every field after the first change is misread.
    /// </summary>
    public new static CtxReadDelegate<GenericProcessInfo> Read = (ctx, reader) =>
    {
      var commandLine = reader.ReadString();
      // Each element goes through ProcessRuntimeInformation.Read, so each runtime comes back as
      // its own kind.
      var runtimes = ReadProcessRuntimeInformationList(ctx, reader);
      var pid = reader.ReadInt();
      var processName = reader.ReadString();
      var _result = new GenericProcessInfo(commandLine, runtimes, pid, processName);
      return _result;
    };
    /// <summary>
    /// This field is declared after Read but is used only inside Read's lambda, which runs after
    /// all static fields have been set.
    /// </summary>
    public static CtxReadDelegate<List<ProcessRuntimeInformation>> ReadProcessRuntimeInformationList = SerializersEx.List<ProcessRuntimeInformation>(ProcessRuntimeInformation.Read);

    public new static CtxWriteDelegate<GenericProcessInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.CommandLine);
      WriteProcessRuntimeInformationList(ctx, writer, value.Runtimes);
      writer.Write(value.Pid);
      writer.Write(value.ProcessName);
    };
    public static CtxWriteDelegate<List<ProcessRuntimeInformation>> WriteProcessRuntimeInformationList = SerializersEx.List<ProcessRuntimeInformation>(ProcessRuntimeInformation.Write);

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((GenericProcessInfo) obj);
    }

    public bool Equals(GenericProcessInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual compares the runtimes element by element in order, so the same runtimes in
      // another order make two processes unequal.
      return CommandLine == other.CommandLine && Runtimes.SequenceEqual(other.Runtimes) && Pid == other.Pid && ProcessName == other.ProcessName;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Each field is folded in as hash * 31 + fieldHash. For fields c, r, p, n the result is
        // ((c * 31 + r) * 31 + p) * 31 + n, so the fields' order matters.
        var hash = 0;
        hash = hash * 31 + CommandLine.GetHashCode();
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Runtimes);
        hash = hash * 31 + Pid.GetHashCode();
        hash = hash * 31 + ProcessName.GetHashCode();
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("GenericProcessInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("commandLine = "); CommandLine.PrintEx(printer); printer.Println();
        printer.Print("runtimes = "); Runtimes.PrintEx(printer); printer.Println();
        printer.Print("pid = "); Pid.PrintEx(printer); printer.Println();
        printer.Print("processName = "); ProcessName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }


  /// <summary>
  /// <p>A process on Windows: its main window's title, its user, its bitness, its command line (null where it
  /// can't be read) and the .NET runtimes found in it.</p>
  /// </summary>
  public class WindowsProcessInfo : RdProcessInfoBase, IPrintable, IEquatable<WindowsProcessInfo>
  {
    [NotNull] public string MainWindowTitle { get; private set; }
    [NotNull] public string User { get; private set; }
    public PlatformKind PlatformKind { get; private set; }
    /// <summary>
    /// This is the only nullable field of the kinds here, and Read and Write use the nullable
    /// string serializer for it alone.
    /// </summary>
    [CanBeNull] public string CommandLine { get; private set; }
    [NotNull] public List<ProcessRuntimeInformation> Runtimes { get; private set; }

    /// <summary>
    /// Every reference argument except commandLine must be non-null.
    /// </summary>
    public WindowsProcessInfo([NotNull] string mainWindowTitle, [NotNull] string user, PlatformKind platformKind, [CanBeNull] string commandLine, [NotNull] List<ProcessRuntimeInformation> runtimes, int pid, [NotNull] string processName) : base(pid, processName)
    {
      if (mainWindowTitle == null) throw new ArgumentNullException("mainWindowTitle");
      if (user == null) throw new ArgumentNullException("user");
      if (runtimes == null) throw new ArgumentNullException("runtimes");
      MainWindowTitle = mainWindowTitle;
      User = user;
      PlatformKind = platformKind;
      CommandLine = commandLine;
      Runtimes = runtimes;
    }

    public void Deconstruct([NotNull] out string mainWindowTitle, [NotNull] out string user, out PlatformKind platformKind, [CanBeNull] out string commandLine, [NotNull] out List<ProcessRuntimeInformation> runtimes, out int pid, [NotNull] out string processName)
    {
      mainWindowTitle = MainWindowTitle;
      user = User;
      platformKind = PlatformKind;
      commandLine = CommandLine;
      runtimes = Runtimes;
      pid = Pid;
      processName = ProcessName;
    }

    /// <summary>
    /// Wire order is title, user, platform kind as an int, nullable command line, runtimes, pid,
    /// then process name.
    /// </summary>
    public new static CtxReadDelegate<WindowsProcessInfo> Read = (ctx, reader) =>
    {
      var mainWindowTitle = reader.ReadString();
      var user = reader.ReadString();
      // The cast from int to the enum does not validate, so an int with no named member still
      // becomes a PlatformKind value.
      var platformKind = (PlatformKind) reader.ReadInt();
      var commandLine = ReadStringNullable(ctx, reader);
      var runtimes = ReadProcessRuntimeInformationList(ctx, reader);
      var pid = reader.ReadInt();
      var processName = reader.ReadString();
      var _result = new WindowsProcessInfo(mainWindowTitle, user, platformKind, commandLine, runtimes, pid, processName);
      return _result;
    };
    /// <summary>
    /// This wrapper around the string reader lets a null command line travel; the other strings use
    /// the plain reader.
    /// </summary>
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass<string>(Serializers.ReadString);
    public static CtxReadDelegate<List<ProcessRuntimeInformation>> ReadProcessRuntimeInformationList = SerializersEx.List<ProcessRuntimeInformation>(ProcessRuntimeInformation.Read);

    public new static CtxWriteDelegate<WindowsProcessInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.MainWindowTitle);
      writer.Write(value.User);
      // The enum is written as its int value to match the ReadInt on the reading side.
      writer.Write((int) value.PlatformKind);
      WriteStringNullable(ctx, writer, value.CommandLine);
      WriteProcessRuntimeInformationList(ctx, writer, value.Runtimes);
      writer.Write(value.Pid);
      writer.Write(value.ProcessName);
    };
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass<string>(Serializers.WriteString);
    public static CtxWriteDelegate<List<ProcessRuntimeInformation>> WriteProcessRuntimeInformationList = SerializersEx.List<ProcessRuntimeInformation>(ProcessRuntimeInformation.Write);

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((WindowsProcessInfo) obj);
    }

    public bool Equals(WindowsProcessInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // CommandLine is compared with ==, which treats two nulls as equal and a null against any
      // text as unequal.
      return MainWindowTitle == other.MainWindowTitle && User == other.User && PlatformKind == other.PlatformKind && CommandLine == other.CommandLine && Runtimes.SequenceEqual(other.Runtimes) && Pid == other.Pid && ProcessName == other.ProcessName;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + MainWindowTitle.GetHashCode();
        hash = hash * 31 + User.GetHashCode();
        hash = hash * 31 + (int) PlatformKind;
        // A null command line contributes 0, e.g. hash = h * 31 + 0, which agrees with how Equals
        // treats nulls.
        hash = hash * 31 + (CommandLine != null ? CommandLine.GetHashCode() : 0);
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Runtimes);
        hash = hash * 31 + Pid.GetHashCode();
        hash = hash * 31 + ProcessName.GetHashCode();
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("WindowsProcessInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("mainWindowTitle = "); MainWindowTitle.PrintEx(printer); printer.Println();
        printer.Print("user = "); User.PrintEx(printer); printer.Println();
        printer.Print("platformKind = "); PlatformKind.PrintEx(printer); printer.Println();
        printer.Print("commandLine = "); CommandLine.PrintEx(printer); printer.Println();
        printer.Print("runtimes = "); Runtimes.PrintEx(printer); printer.Println();
        printer.Print("pid = "); Pid.PrintEx(printer); printer.Println();
        printer.Print("processName = "); ProcessName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }


  /// <summary>
  /// <p>A Windows process that could not be opened: listed by id and name only.</p>
  /// </summary>
  public class InaccessibleProcessInfo : RdProcessInfoBase, IPrintable, IEquatable<InaccessibleProcessInfo>
  {
    /// <summary>
    /// Adds no fields, so it carries only the base's pid and name.
    /// </summary>
    public InaccessibleProcessInfo(int pid, [NotNull] string processName) : base(pid, processName)
    {
    }

    public void Deconstruct(out int pid, [NotNull] out string processName)
    {
      pid = Pid;
      processName = ProcessName;
    }

    /// <summary>
    /// Reads pid then name, the same tail that the other kinds write after their own fields.
    /// </summary>
    public new static CtxReadDelegate<InaccessibleProcessInfo> Read = (ctx, reader) =>
    {
      var pid = reader.ReadInt();
      var processName = reader.ReadString();
      var _result = new InaccessibleProcessInfo(pid, processName);
      return _result;
    };

    public new static CtxWriteDelegate<InaccessibleProcessInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Pid);
      writer.Write(value.ProcessName);
    };

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type check: an InaccessibleProcessInfo never equals a WindowsProcessInfo with the
      // same pid and name.
      if (obj.GetType() != GetType()) return false;
      return Equals((InaccessibleProcessInfo) obj);
    }

    public bool Equals(InaccessibleProcessInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return Pid == other.Pid && ProcessName == other.ProcessName;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // For pid 7 and a name hash n: 0 * 31 + 7 = 7, then 7 * 31 + n = 217 + n.
        hash = hash * 31 + Pid.GetHashCode();
        hash = hash * 31 + ProcessName.GetHashCode();
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("InaccessibleProcessInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("pid = "); Pid.PrintEx(printer); printer.Println();
        printer.Print("processName = "); ProcessName.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
