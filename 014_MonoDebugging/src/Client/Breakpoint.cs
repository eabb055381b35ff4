/*
 * Describes a breakpoint at a file position whose line and column can be moved after creation. The
 * constructor stores the original values, and the internal SetAdjustedLine and SetAdjustedColumn
 * record replacements. Line and Column then report the replacements, while OriginalLine and
 * OriginalColumn keep the first values.
 */
using System;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
  [Serializable]
  public class Breakpoint : BreakEvent
  {
    private int myAdjustedColumn = -1;

    private int myAdjustedLine = -1;
    private int myLine;


    public Breakpoint(FileSystemPath fileName, int line, int column, bool isSolutionFile, bool isMultiMethodBreakpoint)
    {
      IsSolutionFile = isSolutionFile;
      FileName = fileName;
      Column = column;
      Line = line;
      IsMultiMethodBreakpoint = isMultiMethodBreakpoint;
    }

    public bool IsSolutionFile { get; }


    public bool IsMultiMethodBreakpoint { get; }


    public int OriginalColumn { get; private set; }

    public int OriginalLine => myLine;

    public int Column
    {
      get => myAdjustedColumn != -1 ? myAdjustedColumn : OriginalColumn;
      private set => OriginalColumn = value;
    }

    public int Line
    {
      get => myAdjustedLine != -1 ? myAdjustedLine : myLine;
      private set => myLine = value;
    }

    public FileSystemPath FileName { get; }

    internal void SetAdjustedColumn(int newColumn)
    {
      myAdjustedColumn = newColumn;
    }

    internal void SetAdjustedLine(int newLine)
    {
      myAdjustedLine = newLine;
    }

    public override string Presentation()
    {
      return string.Format("{0},{1}", FileName.Name, Line);
    }


    public override string ToString()
    {
      return string.Format("{0}:{1},{2}", FileName.Name, Line, Column);
    }
  }
}
