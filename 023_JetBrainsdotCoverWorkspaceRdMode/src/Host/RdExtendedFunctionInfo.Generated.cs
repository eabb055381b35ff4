/*
 * Carries a function's full name together with its list of source ranges across the Rd wire. Write
 * sends the name, then the list, through a list serializer built from RdFunctionRangeData.Write.
 * Read mirrors this with RdFunctionRangeData.Read and rebuilds through the constructor, which
 * rejects a null name or list. Equality compares the list element by element, so each range's own
 * Equals, and the order of the ranges, decide the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>What is known of a function beyond its id: its full name and its source ranges.</p>
  /// </summary>
  public class RdExtendedFunctionInfo : IPrintable, IEquatable<RdExtendedFunctionInfo>
  {
    [NotNull] public string FullName { get; private set; }
    /// <summary>
    /// The constructor keeps the caller's list itself, not a copy, so later changes to that list
    /// show up here and in Equals and GetHashCode. An empty list is allowed.
    /// </summary>
    [NotNull] public List<RdFunctionRangeData> Ranges { get; private set; }
    
    public RdExtendedFunctionInfo([NotNull] string fullName, [NotNull] List<RdFunctionRangeData> ranges)
    {
      if (fullName == null) throw new ArgumentNullException("fullName");
      if (ranges == null) throw new ArgumentNullException("ranges");
      FullName = fullName;
      Ranges = ranges;
    }
    
    public void Deconstruct([NotNull] out string fullName, [NotNull] out List<RdFunctionRangeData> ranges)
    {
      fullName = FullName;
      ranges = Ranges;
    }
    
    public static CtxReadDelegate<RdExtendedFunctionInfo> Read = (ctx, reader) =>
    {
      var fullName = reader.ReadString();
      var ranges = ReadRdFunctionRangeDataList(ctx, reader);
      var _result = new RdExtendedFunctionInfo(fullName, ranges);
      return _result;
    };
    /// <summary>
    /// Built from RdFunctionRangeData.Read, so any change to that type's wire layout also changes
    /// this type's layout. It must stay paired with WriteRdFunctionRangeDataList, which uses the
    /// matching element writer.
    /// </summary>
    public static CtxReadDelegate<List<RdFunctionRangeData>> ReadRdFunctionRangeDataList = SerializersEx.List<RdFunctionRangeData>(RdFunctionRangeData.Read);
    
    public static CtxWriteDelegate<RdExtendedFunctionInfo> Write = (ctx, writer, value) =>
    {
      writer.Write(value.FullName);
      WriteRdFunctionRangeDataList(ctx, writer, value.Ranges);
    };
    public static CtxWriteDelegate<List<RdFunctionRangeData>> WriteRdFunctionRangeDataList = SerializersEx.List<RdFunctionRangeData>(RdFunctionRangeData.Write);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdExtendedFunctionInfo) obj);
    }
    
    public bool Equals(RdExtendedFunctionInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual is order-sensitive, so the same ranges in another order make two infos
      // unequal. The && also skips walking the list when the names already differ.
      return FullName == other.FullName && Ranges.SequenceEqual(other.Ranges);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + FullName.GetHashCode();
        // The list contributes through ContentHashCode, in step with the element-wise comparison
        // in Equals, because equal infos must hash alike to work as dictionary keys.
        hash = hash * 31 + Ranges.ContentHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdExtendedFunctionInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("fullName = "); FullName.PrintEx(printer); printer.Println();
        printer.Print("ranges = "); Ranges.PrintEx(printer); printer.Println();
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
