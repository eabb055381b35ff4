/*
 * Immutable pair of a node id and a statement index that identifies one statement in a coverage
 * tree. It provides value equality, hashing, printing and a two-int wire format. Read takes the
 * two ints in the same order Write emits them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;
using JetBrains.Serialization;
using JetBrains.Threading;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// Struct that represents coverage tree statement node uniquely
  /// </summary>
  public class RdStatementId : IPrintable, IEquatable<RdStatementId>
  {
    public int NodeId { get; private set; }
    /// <summary>
    /// Neither number is range-checked, so negative values are stored and sent as given.
    /// </summary>
    public int StatementIndex { get; private set; }
    
    public RdStatementId(int nodeId, int statementIndex)
    {
      NodeId = nodeId;
      StatementIndex = statementIndex;
    }
    public void Deconstruct(out int nodeId, out int statementIndex)
    {
      nodeId = NodeId;
      statementIndex = StatementIndex;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdStatementId) obj);
    }

    public bool Equals(RdStatementId other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Two ids are equal when both ints match. There are no reference fields, so only the
      // argument itself needs a null check.
      return NodeId == other.NodeId && StatementIndex == other.StatementIndex;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // int.GetHashCode returns the value itself, so node 2 with statement 5 hashes to (0 * 31 +
        // 2) * 31 + 5 = 67. The unchecked block lets large ids wrap instead of throwing.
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
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdStatementId> Read = (ctx, reader) =>
    {
      // Node id is read first, then statement index. Swapping the order on only one side would
      // silently exchange the two values.
      var nodeId = reader.ReadInt();
      var statementIndex = reader.ReadInt();
      var res = new RdStatementId(nodeId, statementIndex);
      return res;
    };
    
    public static CtxWriteDelegate<RdStatementId> Write = (ctx, writer, value) =>
    {
      writer.Write(value.NodeId);
      writer.Write(value.StatementIndex);
    };
  }
}
