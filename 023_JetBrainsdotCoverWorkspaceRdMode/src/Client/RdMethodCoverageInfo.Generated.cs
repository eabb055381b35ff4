/*
 * Describes one method covered by a test, with its coverage node id, method name and percentage,
 * as an immutable Rd value. Read and Write move the fields in the order int, string, int, and
 * construction re-checks the name for null on every read. Equality and hashing use all three
 * fields, so the same method with a different percentage is a different value.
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
  /// <p>A method covered by a test: its coverage node, name and coverage percent.</p>
  /// </summary>
  public class RdMethodCoverageInfo : IPrintable, IEquatable<RdMethodCoverageInfo>
  {
    public int NodeId { get; private set; }
    [NotNull] public string MethodName { get; private set; }
    public int CoveragePercent { get; private set; }
    
    /// <summary>
    /// No range check is made on coveragePercent, so values outside 0 to 100 pass through
    /// construction and serialization unchanged.
    /// </summary>
    public RdMethodCoverageInfo(int nodeId, [NotNull] string methodName, int coveragePercent)
    {
      if (methodName == null) throw new ArgumentNullException("methodName");
      NodeId = nodeId;
      MethodName = methodName;
      CoveragePercent = coveragePercent;
    }
    
    public void Deconstruct(out int nodeId, [NotNull] out string methodName, out int coveragePercent)
    {
      nodeId = NodeId;
      methodName = MethodName;
      coveragePercent = CoveragePercent;
    }
    
    public static CtxReadDelegate<RdMethodCoverageInfo> Read = (ctx, reader) =>
    {
      // The two ints sit on either side of the string. Swapping the order in Read or Write alone
      // would put the percentage into NodeId.
      var nodeId = reader.ReadInt();
      var methodName = reader.ReadString();
      var coveragePercent = reader.ReadInt();
      var _result = new RdMethodCoverageInfo(nodeId, methodName, coveragePercent);
      return _result;
    };
    
    public static CtxWriteDelegate<RdMethodCoverageInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.NodeId);
      writer.Write(value.MethodName);
      writer.Write(value.CoveragePercent);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdMethodCoverageInfo) obj);
    }
    
    public bool Equals(RdMethodCoverageInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Every field takes part. Two reports for the same node and name but different percentages
      // are not equal.
      return NodeId == other.NodeId && MethodName == other.MethodName && CoveragePercent == other.CoveragePercent;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Example: node 2 and percent 75 give (2*31 + hash(name))*31 + 75, which is 1922 +
        // 31*hash(name) + 75, wrapping under unchecked.
        hash = hash * 31 + NodeId;
        hash = hash * 31 + MethodName.GetHashCode();
        hash = hash * 31 + CoveragePercent;
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdMethodCoverageInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("nodeId = "); NodeId.PrintEx(printer); printer.Println();
        printer.Print("methodName = "); MethodName.PrintEx(printer); printer.Println();
        printer.Print("coveragePercent = "); CoveragePercent.PrintEx(printer); printer.Println();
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
