/*
 * Identifies a statement by a node id and a statement index, as an immutable value with value
 * equality that can be sent over the Rd protocol. Write emits the two ints in the order NodeId
 * then StatementIndex, and Read reads them back in the same order. Swapping either side alone
 * would exchange the two numbers without any error.
 */
namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  using System;
  using JetBrains.Annotations;
  using JetBrains.Collections;
  using JetBrains.Diagnostics;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Calc;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Tasks;
  using JetBrains.Rd.Util;
  using JetBrains.Serialization;
  using JetBrains.Threading;

  public class RdStatementId : IPrintable, IEquatable<RdStatementId>
  {
    public int NodeId { get; private set; }
    public int StatementIndex { get; private set; }
    
    /// <summary>
    /// There are no range checks, so negative or zero values are stored as given.
    /// </summary>
    public RdStatementId(int nodeId, int statementIndex)
    {
      NodeId = nodeId;
      StatementIndex = statementIndex;
    }
    public void Deconstruct(out int nodeId, out int statementIndex)
    {
      nodeId = this.NodeId;
      statementIndex = this.StatementIndex;
    }
    override public bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type matching means a derived instance never equals an RdStatementId.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdStatementId) obj);
    }
    
    public bool Equals(RdStatementId other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return NodeId == other.NodeId && StatementIndex == other.StatementIndex;
    }
    override public int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Int32.GetHashCode returns the value itself, so nodeId 2 with statementIndex 5 gives
        // (0*31+2)*31+5 = 67; unchecked lets large values wrap instead of throwing.
        hash = hash * 31 + NodeId.GetHashCode();
        hash = hash * 31 + StatementIndex.GetHashCode();
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdStatementId (");
      using (printer.IndentCookie())
      {
        printer.Print("nodeId = "); NodeId.PrintEx(printer); printer.Println();
        printer.Print("statementIndex = "); StatementIndex.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    override public string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdStatementId> Read = (ctx, reader) =>
    {
      int nodeId = reader.ReadInt();
      int statementIndex = reader.ReadInt();
      var res =  new RdStatementId(nodeId, statementIndex);
      return res;
    };
    public static CtxWriteDelegate<RdStatementId> Write = (ctx, writer, value) =>
    {
      writer.Write(value.NodeId);
      writer.Write(value.StatementIndex);
    };
  }
}
