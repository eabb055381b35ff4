/*
 * Holds a source span as four ints — start line, start column, end line and end column — and sends
 * them over the Rd wire in exactly that order. No check makes the start come before the end or
 * requires positive values, so a range is kept however the sender built it. Equality and hashing
 * use all four numbers.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>A range of source lines and columns, as a PDB records it.</p>
  /// </summary>
  public class RdPdbRange : IPrintable, IEquatable<RdPdbRange>
  {
    public int StartLine { get; private set; }
    public int StartColumn { get; private set; }
    public int EndLine { get; private set; }
    public int EndColumn { get; private set; }
    
    /// <summary>
    /// The values are stored as given, so an end that lies before the start is accepted here.
    /// </summary>
    public RdPdbRange(int startLine, int startColumn, int endLine, int endColumn)
    {
      StartLine = startLine;
      StartColumn = startColumn;
      EndLine = endLine;
      EndColumn = endColumn;
    }
    
    public void Deconstruct(out int startLine, out int startColumn, out int endLine, out int endColumn)
    {
      startLine = StartLine;
      startColumn = StartColumn;
      endLine = EndLine;
      endColumn = EndColumn;
    }
    
    /// <summary>
    /// Read and Write agree on the field order. Because all four fields are ints, swapping two
    /// reads would still decode without error but would yield a transposed range.
    /// </summary>
    public static CtxReadDelegate<RdPdbRange> Read = (ctx, reader) =>
    {
      var startLine = reader.ReadInt();
      var startColumn = reader.ReadInt();
      var endLine = reader.ReadInt();
      var endColumn = reader.ReadInt();
      var _result = new RdPdbRange(startLine, startColumn, endLine, endColumn);
      return _result;
    };
    
    public static CtxWriteDelegate<RdPdbRange> Write = (ctx, writer, value) =>
    {
      writer.Write(value.StartLine);
      writer.Write(value.StartColumn);
      writer.Write(value.EndLine);
      writer.Write(value.EndColumn);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdPdbRange) obj);
    }
    
    public bool Equals(RdPdbRange other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // All four ints must match, so ranges that overlap or touch are still unequal.
      return StartLine == other.StartLine && StartColumn == other.StartColumn && EndLine == other.EndLine && EndColumn == other.EndColumn;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // Example: the range from 1,2 to 3,4 hashes as ((1*31 + 2)*31 + 3)*31 + 4 = 31810. Large
        // line numbers overflow and wrap under unchecked.
        hash = hash * 31 + StartLine;
        hash = hash * 31 + StartColumn;
        hash = hash * 31 + EndLine;
        hash = hash * 31 + EndColumn;
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdPdbRange (");
      using (printer.IndentCookie())
      {
        printer.Print("startLine = "); StartLine.PrintEx(printer); printer.Println();
        printer.Print("startColumn = "); StartColumn.PrintEx(printer); printer.Println();
        printer.Print("endLine = "); EndLine.PrintEx(printer); printer.Println();
        printer.Print("endColumn = "); EndColumn.PrintEx(printer); printer.Println();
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
