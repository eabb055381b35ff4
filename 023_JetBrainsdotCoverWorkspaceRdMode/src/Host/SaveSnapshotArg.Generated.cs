// ReSharper disable RedundantUsingDirective
#pragma warning disable 109
#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 649
namespace JetBrains.dotCover.Workspace.RdModel.Host {
  using JetBrains.Annotations;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Serialization;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Util;
  using System;
  
  /// <summary>
  /// Immutable argument carrying a target file name and a progress id, written and read as two
  /// strings in that order. Equality and hashing compare by value.
  /// </summary>
  public class SaveSnapshotArg : IPrintable, IEquatable<SaveSnapshotArg> {
    [NotNull] public string TargetFileName {get; private set;}
    [NotNull] public string ProgressId {get; private set;}
    /// <summary>
    /// Throws ArgumentNullException for either null argument. The file name is stored as given,
    /// with no path validation.
    /// </summary>
    public SaveSnapshotArg([NotNull] string targetFileName, [NotNull] string progressId) {
      if (targetFileName == null) throw new System.ArgumentNullException("targetFileName");
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      TargetFileName = targetFileName;
      ProgressId = progressId;
    }
    public void Deconstruct([NotNull] out string targetFileName, [NotNull] out string progressId) {
      targetFileName = TargetFileName;
      progressId = ProgressId;
    }
    
    /// <summary>
    /// Returns false when the runtime types differ, so an instance of a derived type is never equal
    /// to a base instance even when the fields match.
    /// </summary>
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((SaveSnapshotArg) obj);
    }
    
    
    /// <summary>
    /// File names are compared with exact string equality, so paths that differ only in case or
    /// separators count as different.
    /// </summary>
    public bool Equals(SaveSnapshotArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        Equals(TargetFileName, other.TargetFileName) &&
        Equals(ProgressId, other.ProgressId);
    }
    
    /// <summary>
    /// Folds TargetFileName first and ProgressId second as hash*31 + next; this order must stay
    /// consistent across calls.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (TargetFileName != null ? TargetFileName.GetHashCode() : 0);
        hash = hash * 31 + (ProgressId != null ? ProgressId.GetHashCode() : 0);
        return hash;
      }
    }
    
    /// <summary>
    /// Lists targetFileName before progressId, the same order as the constructor and the wire
    /// format.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("SaveSnapshotArg (");
      using (printer.IndentCookie()) {
        printer.Print("targetFileName = "); TargetFileName.PrintEx(printer); printer.Println();
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads targetFileName before progressId. Reversing these reads would silently swap the two
    /// values, because both are strings.
    /// </summary>
    public static CtxReadDelegate<SaveSnapshotArg> Read = (ctx, reader) => {
      var targetFileName = reader.ReadString();
      var progressId = reader.ReadString();
      var _result = new SaveSnapshotArg(targetFileName, progressId);
      return _result;
    };
    
    /// <summary>
    /// Writes the file name first, as Read expects.
    /// </summary>
    public static CtxWriteDelegate<SaveSnapshotArg> Write = (ctx, writer, value) => {
      writer.Write(value.TargetFileName);
      writer.Write(value.ProgressId);
    };
  }
}
