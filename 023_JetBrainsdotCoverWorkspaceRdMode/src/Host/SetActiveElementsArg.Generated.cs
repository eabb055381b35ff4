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
  /// Immutable argument pairing a session id with an array of element ids. Write sends the id and
  /// then the array, and Read rebuilds the object in that order. Equals and GetHashCode use the
  /// array's contents rather than its reference.
  /// </summary>
  public class SetActiveElementsArg : IPrintable, IEquatable<SetActiveElementsArg> {
    [NotNull] public string SessionId {get; private set;}
    [NotNull] public string[] ElementIds {get; private set;}
    /// <summary>
    /// Null for either argument raises ArgumentNullException. An empty array is valid, and the
    /// array itself is stored without copying.
    /// </summary>
    public SetActiveElementsArg([NotNull] string sessionId, [NotNull] string[] elementIds) {
      if (sessionId == null) throw new System.ArgumentNullException("sessionId");
      if (elementIds == null) throw new System.ArgumentNullException("elementIds");
      SessionId = sessionId;
      ElementIds = elementIds;
    }
    public void Deconstruct([NotNull] out string sessionId, [NotNull] out string[] elementIds) {
      sessionId = SessionId;
      elementIds = ElementIds;
    }
    
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((SetActiveElementsArg) obj);
    }
    
    
    /// <summary>
    /// The id must match exactly, and the arrays must have equal length and equal elements in the
    /// same order.
    /// </summary>
    public bool Equals(SetActiveElementsArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        Equals(SessionId, other.SessionId) &&
        ElementIds.SequenceEqual(other.ElementIds);
    }
    
    /// <summary>
    /// Computes SessionId's hash times 31 plus the array's content hash, inside unchecked so
    /// overflow wraps instead of throwing.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (SessionId != null ? SessionId.GetHashCode() : 0);
        hash = hash * 31 + (ElementIds != null ? ElementIds.ContentHashCode() : 0);
        return hash;
      }
    }
    
    /// <summary>
    /// The element ids are printed through PrintEx after the "elementIds = " label on their own
    /// indented line.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("SetActiveElementsArg (");
      using (printer.IndentCookie()) {
        printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
        printer.Print("elementIds = "); ElementIds.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Decoding order is the string first, then the length-prefixed array produced by
    /// WriteStringArray.
    /// </summary>
    public static CtxReadDelegate<SetActiveElementsArg> Read = (ctx, reader) => {
      var sessionId = reader.ReadString();
      var elementIds = ReadStringArray(ctx, reader);
      var _result = new SetActiveElementsArg(sessionId, elementIds);
      return _result;
    };
    /// <summary>
    /// Read calls this delegate only at run time, so its later position in the static initializers
    /// does not matter.
    /// </summary>
    public static CtxReadDelegate<string[]> ReadStringArray = SerializersEx.Array(Serializers.ReadString);
    
    public static CtxWriteDelegate<SetActiveElementsArg> Write = (ctx, writer, value) => {
      writer.Write(value.SessionId);
      WriteStringArray(ctx, writer, value.ElementIds);
    };
    /// <summary>
    /// Pairs with ReadStringArray; if one changes, the other must change too.
    /// </summary>
    public static CtxWriteDelegate<string[]> WriteStringArray = SerializersEx.Array(Serializers.WriteString);
  }
}
