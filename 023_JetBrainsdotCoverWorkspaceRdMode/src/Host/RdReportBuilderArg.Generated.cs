/*
 * Carries the two strings needed to build a report file, the target file name and a progress id,
 * as an immutable value whose fields can never be null. It crosses the protocol through the Read
 * and Write delegates: Read pulls the two strings in the same order that Write pushes them, so the
 * two delegates must be changed together. Equality, hashing and printing all cover both fields, so
 * two instances built from equal strings are interchangeable as dictionary keys and print the same
 * way.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>Arguments for building a report into a file.</p>
  /// </summary>
  public class RdReportBuilderArg : IPrintable, IEquatable<RdReportBuilderArg>
  {
    [NotNull] public string FileName { get; private set; }
    [NotNull] public string ProgressId { get; private set; }
    
    public RdReportBuilderArg([NotNull] string fileName, [NotNull] string progressId)
    {
      // After these checks both properties are non-null, which is what lets Equals and GetHashCode
      // call string members without guarding against null.
      if (fileName == null) throw new ArgumentNullException("fileName");
      if (progressId == null) throw new ArgumentNullException("progressId");
      FileName = fileName;
      ProgressId = progressId;
    }
    
    public void Deconstruct([NotNull] out string fileName, [NotNull] out string progressId)
    {
      fileName = FileName;
      progressId = ProgressId;
    }
    
    /// <summary>
    /// Field order on the wire is FileName then ProgressId; swapping the order here or in Write
    /// would silently exchange the two values on the other side.
    /// </summary>
    public static CtxReadDelegate<RdReportBuilderArg> Read = (ctx, reader) =>
    {
      var fileName = reader.ReadString();
      var progressId = reader.ReadString();
      // Reading goes through the constructor, so its null checks apply to decoded values as well.
      var _result = new RdReportBuilderArg(fileName, progressId);
      return _result;
    };
    
    public static CtxWriteDelegate<RdReportBuilderArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.FileName);
      writer.Write(value.ProgressId);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requires the exact runtime type, so a subclass instance never equals a base instance even
      // when its fields match.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdReportBuilderArg) obj);
    }
    
    public bool Equals(RdReportBuilderArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return FileName == other.FileName && ProgressId == other.ProgressId;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Hash is 31 times the running value plus each field's hash, with wrapping overflow; for
        // field hashes 2 and 5 this gives 0*31+2 = 2, then 2*31+5 = 67.
        hash = hash * 31 + FileName.GetHashCode();
        hash = hash * 31 + ProgressId.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdReportBuilderArg (");
      using (printer.IndentCookie())
      {
        printer.Print("fileName = "); FileName.PrintEx(printer); printer.Println();
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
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
