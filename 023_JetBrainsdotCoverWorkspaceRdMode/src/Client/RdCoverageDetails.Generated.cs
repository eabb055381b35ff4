/*
 * Carries three coverage numbers as an immutable value compared by content: covered statements,
 * total statements and a percent. Values are set only through the constructor, and equality and
 * hashing use all three fields. On the wire the value travels as two longs followed by an int,
 * with no identifier, since it is plain data rather than a bound object.
 */
using System;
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

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class RdCoverageDetails : IPrintable, IEquatable<RdCoverageDetails>
  {
    public long CoveredStatements { get; private set; }
    public long TotalStatements { get; private set; }
    public int CoveragePercent { get; private set; }
    
    /// <summary>
    /// The percent is stored as passed in, not computed from the two counts.
    /// </summary>
    public RdCoverageDetails(long coveredStatements, long totalStatements, int coveragePercent)
    {
      CoveredStatements = coveredStatements;
      TotalStatements = totalStatements;
      CoveragePercent = coveragePercent;
    }
    
    
    public void Deconstruct(out long coveredStatements, out long totalStatements, out int coveragePercent)
    {
      coveredStatements = CoveredStatements;
      totalStatements = TotalStatements;
      coveragePercent = CoveragePercent;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requires an exact type match, so an instance of a derived type never equals a base
      // instance, even with the same numbers.
      if (obj.GetType() != GetType()) return false;
      return Equals((RdCoverageDetails) obj);
    }
    
    public bool Equals(RdCoverageDetails other)
    {
      // This type has no == overload, so this is a reference null check.
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return CoveredStatements == other.CoveredStatements && TotalStatements == other.TotalStatements && CoveragePercent == other.CoveragePercent;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        // Example: covered 3, total 4, percent 75 gives 3, then 3*31+4=97, then 97*31+75=3082.
        // Unchecked lets large counts wrap instead of throwing.
        var hash = 0;
        hash = hash * 31 + CoveredStatements.GetHashCode();
        hash = hash * 31 + TotalStatements.GetHashCode();
        hash = hash * 31 + CoveragePercent.GetHashCode();
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdCoverageDetails (");
      using (printer.IndentCookie())
      {
        printer.Print("coveredStatements = "); CoveredStatements.PrintEx(printer); printer.Println();
        printer.Print("totalStatements = "); TotalStatements.PrintEx(printer); printer.Println();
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
    
    
    public static CtxReadDelegate<RdCoverageDetails> Read = (ctx, reader) =>
    {
      // The order long, long, int must match Write exactly, because no tags or lengths separate
      // the values.
      var coveredStatements = reader.ReadLong();
      var totalStatements = reader.ReadLong();
      var coveragePercent = reader.ReadInt();
      var _result = new RdCoverageDetails(coveredStatements, totalStatements, coveragePercent);
      return _result;
    };
    
    public static CtxWriteDelegate<RdCoverageDetails> Write = (ctx, writer, value) =>
    {
      writer.Write(value.CoveredStatements);
      writer.Write(value.TotalStatements);
      writer.Write(value.CoveragePercent);
    };
  }
}
