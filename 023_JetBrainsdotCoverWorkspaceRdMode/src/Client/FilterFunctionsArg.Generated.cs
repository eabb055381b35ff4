/*
 * Packs the arguments of a function-filter request into one immutable value that Rd can serialize,
 * compare and print. Read and Write walk the same field order: the filter string, then a nullable
 * long through the NullableStruct wrapper, then the int count. Any change to one side must be
 * mirrored on the other. Equality and hashing follow the same three fields, so two arguments with
 * equal contents work interchangeably as dictionary keys.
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
  /// <p>Arguments for filtering the functions of a snapshot: a name filter, an optional assembly and the most functions to return.</p>
  /// </summary>
  public class FilterFunctionsArg : IPrintable, IEquatable<FilterFunctionsArg>
  {
    [NotNull] public string Filter { get; private set; }
    public long? MetadataIndex { get; private set; }
    public int MaxCount { get; private set; }
    
    public FilterFunctionsArg([NotNull] string filter, long? metadataIndex, int maxCount)
    {
      if (filter == null) throw new ArgumentNullException("filter");
      Filter = filter;
      MetadataIndex = metadataIndex;
      MaxCount = maxCount;
    }
    
    public void Deconstruct([NotNull] out string filter, out long? metadataIndex, out int maxCount)
    {
      filter = Filter;
      metadataIndex = MetadataIndex;
      maxCount = MaxCount;
    }
    
    public static CtxReadDelegate<FilterFunctionsArg> Read = (ctx, reader) =>
    {
      var filter = reader.ReadString();
      // MetadataIndex is optional, so it goes through the nullable reader rather than a plain
      // ReadLong. The lambda looks up the static ReadLongNullable only when it runs, so declaring
      // that field after Read does not matter.
      var metadataIndex = ReadLongNullable(ctx, reader);
      var maxCount = reader.ReadInt();
      var _result = new FilterFunctionsArg(filter, metadataIndex, maxCount);
      return _result;
    };
    /// <summary>
    /// Wraps the plain long reader for the nullable MetadataIndex. WriteLongNullable below uses the
    /// same wrapper, so both sides agree on how the null case is encoded.
    /// </summary>
    public static CtxReadDelegate<long?> ReadLongNullable = SerializersEx.NullableStruct<long>((ctx, reader) => reader.ReadLong());
    
    public static CtxWriteDelegate<FilterFunctionsArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Filter);
      WriteLongNullable(ctx, writer, value.MetadataIndex);
      writer.Write(value.MaxCount);
    };
    public static CtxWriteDelegate<long?> WriteLongNullable = SerializersEx.NullableStruct<long>((ctx, writer, value) => writer.Write(value));
    
    public override bool Equals(object obj)
    {
      // The exact-type check means an instance of a derived type never equals a
      // FilterFunctionsArg, even when the fields match.
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((FilterFunctionsArg) obj);
    }
    
    public bool Equals(FilterFunctionsArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The long? values are compared through object.Equals. Two nulls count as equal, and null
      // never equals a present index.
      return Filter == other.Filter && Equals(MetadataIndex, other.MetadataIndex) && MaxCount == other.MaxCount;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Filter.GetHashCode();
        // A null index adds 0, the same as index 0, whose long hash is 0. So ("a", null, 10) and
        // ("a", 0, 10) hash alike but are not equal; Equals still tells them apart.
        hash = hash * 31 + (MetadataIndex != null ? MetadataIndex.GetHashCode() : 0);
        hash = hash * 31 + MaxCount;
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("FilterFunctionsArg (");
      using (printer.IndentCookie())
      {
        printer.Print("filter = "); Filter.PrintEx(printer); printer.Println();
        printer.Print("metadataIndex = "); MetadataIndex.PrintEx(printer); printer.Println();
        printer.Print("maxCount = "); MaxCount.PrintEx(printer); printer.Println();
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
