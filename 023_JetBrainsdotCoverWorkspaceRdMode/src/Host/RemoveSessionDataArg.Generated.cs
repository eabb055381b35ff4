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
  /// Immutable pair of a progress id and a session id, serialized as two strings in that order. It
  /// supports deconstruction, content equality and pretty printing.
  /// </summary>
  public class RemoveSessionDataArg : IPrintable, IEquatable<RemoveSessionDataArg> {
    [NotNull] public string ProgressId {get; private set;}
    [NotNull] public string SessionId {get; private set;}
    /// <summary>
    /// Throws ArgumentNullException naming whichever argument is null. Empty strings pass.
    /// </summary>
    public RemoveSessionDataArg([NotNull] string progressId, [NotNull] string sessionId) {
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      if (sessionId == null) throw new System.ArgumentNullException("sessionId");
      ProgressId = progressId;
      SessionId = sessionId;
    }
    /// <summary>
    /// Enables positional deconstruction, for example var (p, s) = arg, returning the fields in
    /// constructor order.
    /// </summary>
    public void Deconstruct([NotNull] out string progressId, [NotNull] out string sessionId) {
      progressId = ProgressId;
      sessionId = SessionId;
    }
    
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RemoveSessionDataArg) obj);
    }
    
    
    /// <summary>
    /// Equal only when both strings match exactly under the default string equality, which is
    /// ordinal and case-sensitive. For example, "S1" and "s1" differ.
    /// </summary>
    public bool Equals(RemoveSessionDataArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        Equals(ProgressId, other.ProgressId) &&
        Equals(SessionId, other.SessionId);
    }
    
    /// <summary>
    /// Computes ProgressId's hash times 31 plus SessionId's hash, wrapping on overflow. Swapping
    /// the two values generally gives a different hash.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (ProgressId != null ? ProgressId.GetHashCode() : 0);
        hash = hash * 31 + (SessionId != null ? SessionId.GetHashCode() : 0);
        return hash;
      }
    }
    
    /// <summary>
    /// Each field is printed on its own indented line between the type header and the closing
    /// parenthesis.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("RemoveSessionDataArg (");
      using (printer.IndentCookie()) {
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
        printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// The first string read becomes progressId and the second becomes sessionId. This must match
    /// the order used in Write.
    /// </summary>
    public static CtxReadDelegate<RemoveSessionDataArg> Read = (ctx, reader) => {
      var progressId = reader.ReadString();
      var sessionId = reader.ReadString();
      var _result = new RemoveSessionDataArg(progressId, sessionId);
      return _result;
    };
    
    /// <summary>
    /// The ctx parameter is unused because both fields are plain strings.
    /// </summary>
    public static CtxWriteDelegate<RemoveSessionDataArg> Write = (ctx, writer, value) => {
      writer.Write(value.ProgressId);
      writer.Write(value.SessionId);
    };
  }
}
