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
  /// Immutable argument pairing a progress id with an array of valid session ids. Write emits
  /// progressId and then the array, and Read consumes them in that order to rebuild the instance.
  /// Equality and hashing compare content, with the array compared in order.
  /// </summary>
  public class RemoveInvalidSessionsDataArg : IPrintable, IEquatable<RemoveInvalidSessionsDataArg> {
    [NotNull] public string ProgressId {get; private set;}
    [NotNull] public string[] ValidSessionIds {get; private set;}
    /// <summary>
    /// Throws ArgumentNullException for a null progressId or array. An empty array is allowed, and
    /// the array reference is kept without copying.
    /// </summary>
    public RemoveInvalidSessionsDataArg([NotNull] string progressId, [NotNull] string[] validSessionIds) {
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      if (validSessionIds == null) throw new System.ArgumentNullException("validSessionIds");
      ProgressId = progressId;
      ValidSessionIds = validSessionIds;
    }
    public void Deconstruct([NotNull] out string progressId, [NotNull] out string[] validSessionIds) {
      progressId = ProgressId;
      validSessionIds = ValidSessionIds;
    }
    
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RemoveInvalidSessionsDataArg) obj);
    }
    
    
    /// <summary>
    /// The array is compared element by element with SequenceEqual, so the same ids in a different
    /// order make the two instances unequal.
    /// </summary>
    public bool Equals(RemoveInvalidSessionsDataArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        Equals(ProgressId, other.ProgressId) &&
        ValidSessionIds.SequenceEqual(other.ValidSessionIds);
    }
    
    /// <summary>
    /// Uses the same 31-multiplier fold as the sibling argument types: the result is ProgressId's
    /// hash times 31 plus the array's content hash, wrapping on overflow.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (ProgressId != null ? ProgressId.GetHashCode() : 0);
        hash = hash * 31 + (ValidSessionIds != null ? ValidSessionIds.ContentHashCode() : 0);
        return hash;
      }
    }
    
    /// <summary>
    /// Output has three parts: a header, indented lines for progressId and validSessionIds, then a
    /// closing parenthesis.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("RemoveInvalidSessionsDataArg (");
      using (printer.IndentCookie()) {
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
        printer.Print("validSessionIds = "); ValidSessionIds.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Reads a string and then a string array, matching the order Write produces. A null decoded
    /// from the stream would make the constructor throw.
    /// </summary>
    public static CtxReadDelegate<RemoveInvalidSessionsDataArg> Read = (ctx, reader) => {
      var progressId = reader.ReadString();
      var validSessionIds = ReadStringArray(ctx, reader);
      var _result = new RemoveInvalidSessionsDataArg(progressId, validSessionIds);
      return _result;
    };
    /// <summary>
    /// This static is resolved when Read executes rather than when Read is initialized, so it being
    /// declared later is fine.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array(Serializers.ReadString);
    
    public static CtxWriteDelegate<RemoveInvalidSessionsDataArg> Write = (ctx, writer, value) => {
      writer.Write(value.ProgressId);
      WriteStringArray(ctx, writer, value.ValidSessionIds);
    };
    /// <summary>
    /// The array counterpart of ReadStringArray; both must change together to keep the format
    /// symmetric.
    /// </summary>
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array(Serializers.WriteString);
  }
}
