/*
 * Immutable coverage result for one statement tree node: an outdated flag, an info type and an
 * array of statement indices. Equality compares the array by content with SequenceEqual, and the
 * hash uses ContentHashCode, so two results with the same indices in the same order act as the
 * same key. Read and Write send the bool, then the enum as an int, then the int array.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
  /// Data structure that represents statement coverage information for specified statement tree node
  /// </summary>
  public class RdStatementsCoverageInfo : IPrintable, IEquatable<RdStatementsCoverageInfo>
  {
    public bool Outdated { get; private set; }
    public RdStatementsCoverageInfoType InfoType { get; private set; }
    [NotNull]
    public int[] StatementIndices { get; private set; }
    
    public RdStatementsCoverageInfo(bool outdated, RdStatementsCoverageInfoType infoType, [NotNull] int[] statementIndices)
    {
      // Only the array is null-checked, and an empty array is accepted.
      if (statementIndices == null) throw new ArgumentNullException(nameof(statementIndices));
      
      Outdated = outdated;
      InfoType = infoType;
      StatementIndices = statementIndices;
    }
    
    public void Deconstruct(out bool outdated, out RdStatementsCoverageInfoType infoType, [NotNull] out int[] statementIndices)
    {
      outdated = Outdated;
      infoType = InfoType;
      statementIndices = StatementIndices;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdStatementsCoverageInfo) obj);
    }

    public bool Equals(RdStatementsCoverageInfo other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual is order-sensitive, so index arrays {1, 2} and {2, 1} are not equal.
      return Outdated == other.Outdated && InfoType == other.InfoType && StatementIndices.SequenceEqual(other.StatementIndices);
    }
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Outdated.GetHashCode();
        // The enum contributes its underlying int value directly to the hash.
        hash = hash * 31 + (int) InfoType;
        hash = hash * 31 + StatementIndices.ContentHashCode();
        return hash;
      }
    }
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdStatementsCoverageInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("outdated = "); Outdated.PrintEx(printer); printer.Println();
        printer.Print("infoType = "); InfoType.PrintEx(printer); printer.Println();
        printer.Print("statementIndices = "); StatementIndices.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdStatementsCoverageInfo> Read = (ctx, reader) =>
    {
      var outdated = reader.ReadBool();
      // The enum travels as its int value and is cast back to RdStatementsCoverageInfoType. The
      // order bool, int, array must match Write.
      var infoType = (RdStatementsCoverageInfoType) reader.ReadInt();
      var statementIndices = Serializers.ReadIntArray(ctx, reader);
      var res = new RdStatementsCoverageInfo(outdated, infoType, statementIndices);
      return res;
    };
    
    public static CtxWriteDelegate<RdStatementsCoverageInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Outdated);
      writer.Write((int) value.InfoType);
      Serializers.WriteIntArray(ctx, writer, value.StatementIndices);
    };
  }
}
