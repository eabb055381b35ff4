/*
 * Names one test within a unit-test session by the session id and the element id, as an immutable
 * Rd value. The two required strings travel in the order session id then element id. Equality and
 * hashing use both, so the same element in two sessions gives two distinct ids.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// <p>A test of a unit-test session: the session's id and the test element's persistent id.</p>
  /// </summary>
  public class RdUnitTestSessionTestId : IPrintable, IEquatable<RdUnitTestSessionTestId>
  {
    [NotNull] public string SessionId { get; private set; }
    [NotNull] public string ElementId { get; private set; }
    
    /// <summary>
    /// Both ids are required. Read also constructs through here, so deserialized values are held to
    /// the same non-null rule.
    /// </summary>
    public RdUnitTestSessionTestId([NotNull] string sessionId, [NotNull] string elementId)
    {
      if (sessionId == null) throw new ArgumentNullException("sessionId");
      if (elementId == null) throw new ArgumentNullException("elementId");
      SessionId = sessionId;
      ElementId = elementId;
    }
    
    public void Deconstruct([NotNull] out string sessionId, [NotNull] out string elementId)
    {
      sessionId = SessionId;
      elementId = ElementId;
    }
    
    public static CtxReadDelegate<RdUnitTestSessionTestId> Read = (ctx, reader) =>
    {
      // Both values are strings, so Read and Write must keep the same order. Otherwise the session
      // and element ids swap without any error.
      var sessionId = reader.ReadString();
      var elementId = reader.ReadString();
      var _result = new RdUnitTestSessionTestId(sessionId, elementId);
      return _result;
    };
    
    public static CtxWriteDelegate<RdUnitTestSessionTestId> Write = (ctx, writer, value) =>
    {
      writer.Write(value.SessionId);
      writer.Write(value.ElementId);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdUnitTestSessionTestId) obj);
    }
    
    public bool Equals(RdUnitTestSessionTestId other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Both ids are compared ordinally with ==, so ids differing only in case do not match.
      return SessionId == other.SessionId && ElementId == other.ElementId;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // The session hash is multiplied by 31 before the element hash is added. Swapping the two
        // ids generally gives a different hash, consistent with Equals treating them as distinct.
        hash = hash * 31 + SessionId.GetHashCode();
        hash = hash * 31 + ElementId.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdUnitTestSessionTestId (");
      using (printer.IndentCookie())
      {
        printer.Print("sessionId = "); SessionId.PrintEx(printer); printer.Println();
        printer.Print("elementId = "); ElementId.PrintEx(printer); printer.Println();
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
