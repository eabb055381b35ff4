// ReSharper disable RedundantUsingDirective
#pragma warning disable 109
#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 649
namespace JetBrains.dotCover.Workspace.RdModel.Host {
  using JetBrains.Annotations;
  using JetBrains.Collections;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Serialization;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Util;
  using System;
  using System.Linq;
  
  /// <summary>
  /// Immutable argument holding two jagged string arrays, one of excluded paths and one of included
  /// paths, where each inner array is one path's segments. Write emits excluded before included,
  /// and Read reads them back in that order. Equality compares the outer arrays with SequenceEqual.
  /// </summary>
  public class SetExcludedAndIncludedPathsArg : IPrintable, IEquatable<SetExcludedAndIncludedPathsArg> {
    [NotNull] public string[][] ExcludedPaths {get; private set;}
    [NotNull] public string[][] IncludedPaths {get; private set;}
    /// <summary>
    /// Only the outer arrays are null-checked. Inner arrays and their strings are not validated
    /// here.
    /// </summary>
    public SetExcludedAndIncludedPathsArg([NotNull] string[][] excludedPaths, [NotNull] string[][] includedPaths) {
      if (excludedPaths == null) throw new System.ArgumentNullException("excludedPaths");
      if (includedPaths == null) throw new System.ArgumentNullException("includedPaths");
      ExcludedPaths = excludedPaths;
      IncludedPaths = includedPaths;
    }
    public void Deconstruct([NotNull] out string[][] excludedPaths, [NotNull] out string[][] includedPaths) {
      excludedPaths = ExcludedPaths;
      includedPaths = IncludedPaths;
    }
    
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((SetExcludedAndIncludedPathsArg) obj);
    }
    
    
    /// <summary>
    /// SequenceEqual on string[][] compares the inner arrays with default array equality, which is
    /// by reference. Two separately built arrays with identical paths therefore compare unequal
    /// unless they share the same inner array instances.
    /// </summary>
    public bool Equals(SetExcludedAndIncludedPathsArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        ExcludedPaths.SequenceEqual(other.ExcludedPaths) &&
        IncludedPaths.SequenceEqual(other.IncludedPaths);
    }
    
    /// <summary>
    /// Folds the two content hashes as excludedHash*31 + includedHash, wrapping on overflow.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (ExcludedPaths != null ? ExcludedPaths.ContentHashCode() : 0);
        hash = hash * 31 + (IncludedPaths != null ? IncludedPaths.ContentHashCode() : 0);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer) {
      printer.Println("SetExcludedAndIncludedPathsArg (");
      using (printer.IndentCookie()) {
        printer.Print("excludedPaths = "); ExcludedPaths.PrintEx(printer); printer.Println();
        printer.Print("includedPaths = "); IncludedPaths.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Both lists use the same nested reader, so only their position in the stream tells excluded
    /// from included.
    /// </summary>
    public static CtxReadDelegate<SetExcludedAndIncludedPathsArg> Read = (ctx, reader) => {
      var excludedPaths = ReadStringArrayArray(ctx, reader);
      var includedPaths = ReadStringArrayArray(ctx, reader);
      var _result = new SetExcludedAndIncludedPathsArg(excludedPaths, includedPaths);
      return _result;
    };
    /// <summary>
    /// The nested Array over Array over ReadString decodes a count of inner arrays, each of which
    /// is itself a counted list of strings.
    /// </summary>
    public static CtxReadDelegate<string[][]> ReadStringArrayArray = SerializersEx.Array(SerializersEx.Array(Serializers.ReadString));
    
    public static CtxWriteDelegate<SetExcludedAndIncludedPathsArg> Write = (ctx, writer, value) => {
      WriteStringArrayArray(ctx, writer, value.ExcludedPaths);
      WriteStringArrayArray(ctx, writer, value.IncludedPaths);
    };
    /// <summary>
    /// Mirrors ReadStringArrayArray's nesting. Both must keep the same structure for a round trip
    /// to reproduce the paths.
    /// </summary>
    public static CtxWriteDelegate<string[][]> WriteStringArrayArray = SerializersEx.Array(SerializersEx.Array(Serializers.WriteString));
  }
}
