/*
 * Defines the kinds of .NET runtime a process can host and how each is written to and read from
 * the protocol. The abstract base's Read and Write go through polymorphic serialization, so a
 * value of any kind travels with its type identity and comes back as that kind. Each concrete kind
 * supplies its own Read and Write for its fields. DesktopClrRuntime carries one version string,
 * while the two CoreCLR kinds carry no fields, so their type alone is the whole message. Equality
 * and hashing follow the fields, which makes any two instances of a field-less kind equal.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.Platform.DebuggerAgent.Model
{
  /// <summary>
  /// <p>A .NET runtime found in a process; it travels by the type id of its kind.</p>
  /// </summary>
  public abstract class ProcessRuntimeInformation
  {
    /// <summary>
    /// This pair is what the runtime lists of the process kinds use, so a list can mix kinds; each
    /// subclass hides these with its own field-level delegates declared with new.
    /// </summary>
    public static CtxReadDelegate<ProcessRuntimeInformation> Read = Polymorphic<ProcessRuntimeInformation>.Read;
    public static CtxWriteDelegate<ProcessRuntimeInformation> Write = Polymorphic<ProcessRuntimeInformation>.Write;
  }


  /// <summary>
  /// <p>A .NET Framework runtime loaded into a Windows process, by its version ("v4.0.30319").</p>
  /// </summary>
  public class DesktopClrRuntime : ProcessRuntimeInformation, IPrintable, IEquatable<DesktopClrRuntime>
  {
    [NotNull] public string Version { get; private set; }

    /// <summary>
    /// A null version is refused here, so Read, Write, Equals and GetHashCode all use Version
    /// without checking it.
    /// </summary>
    public DesktopClrRuntime([NotNull] string version)
    {
      if (version == null) throw new ArgumentNullException("version");
      Version = version;
    }

    public void Deconstruct([NotNull] out string version)
    {
      version = Version;
    }

    /// <summary>
    /// Reads only the version string; no type identity is read or written at this level, which
    /// leaves that to the base's polymorphic pair.
    /// </summary>
    public new static CtxReadDelegate<DesktopClrRuntime> Read = (ctx, reader) =>
    {
      var version = reader.ReadString();
      var _result = new DesktopClrRuntime(version);
      return _result;
    };

    public new static CtxWriteDelegate<DesktopClrRuntime> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Version);
    };

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type match, so an instance of a derived class never equals one of this class, even
      // with the same version.
      if (obj.GetType() != GetType()) return false;
      return Equals((DesktopClrRuntime) obj);
    }

    public bool Equals(DesktopClrRuntime other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return Version == other.Version;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // With one field and a start of 0, hash = 0 * 31 + Version.GetHashCode(), so the result is
        // just the string's hash.
        hash = hash * 31 + Version.GetHashCode();
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("DesktopClrRuntime (");
      using (printer.IndentCookie())
      {
        printer.Print("version = "); Version.PrintEx(printer); printer.Println();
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
  /// <p>A .NET (Core) runtime: a process of the dotnet host, or a self-contained one.</p>
  /// </summary>
  public class GenericCoreClrRuntime : ProcessRuntimeInformation, IPrintable, IEquatable<GenericCoreClrRuntime>
  {
    /// <summary>
    /// No fields: reading consumes nothing from the stream and returns a new instance.
    /// </summary>
    public new static CtxReadDelegate<GenericCoreClrRuntime> Read = (ctx, reader) =>
    {
      var _result = new GenericCoreClrRuntime();
      return _result;
    };

    /// <summary>
    /// Writes nothing; on the wire this kind is told apart only by its type identity.
    /// </summary>
    public new static CtxWriteDelegate<GenericCoreClrRuntime> Write = (ctx, writer, value) =>
    {
    };

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((GenericCoreClrRuntime) obj);
    }

    /// <summary>
    /// Any non-null instance of this class equals any other, since there is no field to compare.
    /// </summary>
    public bool Equals(GenericCoreClrRuntime other)
    {
      return !ReferenceEquals(null, other);
    }

    public override int GetHashCode()
    {
      // A constant 0 gives every instance the same hash, as required because all instances are
      // equal.
      return 0;
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Print("GenericCoreClrRuntime");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }


  /// <summary>
  /// <p>The CoreCLR of a UWP app on Windows.</p>
  /// </summary>
  public class UwpCoreClrRuntime : ProcessRuntimeInformation, IPrintable, IEquatable<UwpCoreClrRuntime>
  {
    /// <summary>
    /// Like GenericCoreClrRuntime, this kind has no fields: Read only builds an instance and Write
    /// writes nothing.
    /// </summary>
    public new static CtxReadDelegate<UwpCoreClrRuntime> Read = (ctx, reader) =>
    {
      var _result = new UwpCoreClrRuntime();
      return _result;
    };

    public new static CtxWriteDelegate<UwpCoreClrRuntime> Write = (ctx, writer, value) =>
    {
    };

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The GetType check keeps a UwpCoreClrRuntime from ever equalling a GenericCoreClrRuntime,
      // although neither compares any fields.
      if (obj.GetType() != GetType()) return false;
      return Equals((UwpCoreClrRuntime) obj);
    }

    public bool Equals(UwpCoreClrRuntime other)
    {
      return !ReferenceEquals(null, other);
    }

    public override int GetHashCode()
    {
      return 0;
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Print("UwpCoreClrRuntime");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
