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
  using System.Collections.Generic;
  using System.Linq;
  
  /// <summary>
  /// Immutable message argument that holds a progress id, a session id and a list of element ids.
  /// Write puts the fields on the wire as progressId, sessionId, elementIds, and Read takes them
  /// off in that same order, so any change to one delegate must be mirrored in the other. Equals
  /// and GetHashCode compare by content rather than by reference.
  /// </summary>
  public class RemoveElementsDataArg : IPrintable, IEquatable<RemoveElementsDataArg> {
    [NotNull] public string ProgressId {get; private set;}
    [NotNull] public string SessionId {get; private set;}
    [NotNull] public List<string> ElementIds {get; private set;}
    /// <summary>
    /// Throws ArgumentNullException naming the offending parameter if any argument is null; empty
    /// strings and an empty list are accepted. The list reference is stored as given, so later
    /// changes the caller makes to it show through ElementIds.
    /// </summary>
    public RemoveElementsDataArg([NotNull] string progressId, [NotNull] string sessionId, [NotNull] List<string> elementIds) {
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      if (sessionId == null) throw new System.ArgumentNullException("sessionId");
      if (elementIds == null) throw new System.ArgumentNullException("elementIds");
      ProgressId = progressId;
      SessionId = sessionId;
      ElementIds = elementIds;
    }
    public void Deconstruct([NotNull] out string progressId, [NotNull] out string sessionId, [NotNull] out List<string> elementIds) {
      progressId = ProgressId;
      sessionId = SessionId;
      elementIds = ElementIds;
    }
    
    override public bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RemoveElementsDataArg) obj);
    }
    
    
    /// <summary>
    /// Strings are compared with Equals and the list with SequenceEqual, so element order matters:
    /// ["a","b"] and ["b","a"] are not equal.
    /// </summary>
    public bool Equals(RemoveElementsDataArg other) {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return 
        Equals(ProgressId, other.ProgressId) &&
        Equals(SessionId, other.SessionId) &&
        ElementIds.SequenceEqual(other.ElementIds);
    }
    
    /// <summary>
    /// Folds each field as hash*31 + fieldHash, starting from 0 and wrapping on overflow inside
    /// unchecked. With field hashes h1, h2, h3 the result is (h1*31 + h2)*31 + h3. The null
    /// branches fall back to 0, although the constructor never lets a field be null.
    /// </summary>
    override public int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 31 + (ProgressId != null ? ProgressId.GetHashCode() : 0);
        hash = hash * 31 + (SessionId != null ? SessionId.GetHashCode() : 0);
        hash = hash * 31 + (ElementIds != null ? ElementIds.ContentHashCode() : 0);
        return hash;
      }
    }
    
    /// <summary>
    /// Prints a header line, then one indented "name = value" line per field, then a closing
    /// parenthesis; the indent is undone when the cookie is disposed.
    /// </summary>
    public void Print(PrettyPrinter printer) {
      printer.Println("RemoveElementsDataArg (");
      using (printer.IndentCookie()) {
        printer.Print("progressId = "); ProgressId.PrintEx(printer); printer.Println();
        printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
        printer.Print("elementIds = "); ElementIds.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    /// <summary>
    /// Produces the same layout as Print, written on a single line.
    /// </summary>
    override public string ToString() {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// The constructor's null checks also apply to values decoded here.
    /// </summary>
    public static CtxReadDelegate<RemoveElementsDataArg> Read = (ctx, reader) => {
      var progressId = reader.ReadString();
      var sessionId = reader.ReadString();
      var elementIds = ReadStringList(ctx, reader);
      var _result = new RemoveElementsDataArg(progressId, sessionId, elementIds);
      return _result;
    };
    /// <summary>
    /// Read looks up this field only when it runs, after all static initializers have finished, so
    /// declaring it after Read is not a problem.
    /// </summary>
    public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List(Serializers.ReadString);
    
    public static CtxWriteDelegate<RemoveElementsDataArg> Write = (ctx, writer, value) => {
      writer.Write(value.ProgressId);
      writer.Write(value.SessionId);
      WriteStringList(ctx, writer, value.ElementIds);
    };
    /// <summary>
    /// Must stay symmetric with ReadStringList so the list written by Write decodes back element
    /// for element.
    /// </summary>
    public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List(Serializers.WriteString);
  }
}
