/*
 * Holds a source breakpoint's file, lifetime and flags along with the line and column it was
 * requested at. The debugger can later overlay adjusted positions through SetAdjustedLine and
 * SetAdjustedColumn. Line and Column return the adjusted value once one is set, and OriginalLine
 * and OriginalColumn keep the requested values.
 */
using System;
using Debugger.Common.PathResolution;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Client
{
  [Serializable]
  public class Breakpoint : BreakEvent
  {
    public Lifetime Lifetime { get; }
    public IUserDebugPath FileName { get; }
    public bool IsSolutionFile { get; }
    public bool IsMultiMethodBreakpoint { get; }

    public int OriginalColumn { get; private set; }

    public int OriginalLine => myLine;

    /// <summary>
    /// -1 marks "not adjusted", so Line and Column fall back to the originals; passing -1 to an
    /// adjust setter restores the original position.
    /// </summary>
    private int myAdjustedColumn = -1;
    private int myAdjustedLine = -1;
    private int myLine;

    public int Column
    {
      get => myAdjustedColumn == -1 ? OriginalColumn : myAdjustedColumn;
      private set => OriginalColumn = value;
    }

    public int Line
    {
      get => myAdjustedLine == -1 ? myLine : myAdjustedLine;
      private set => myLine = value;
    }

    public Breakpoint(Lifetime lifetime, IUserDebugPath fileName, int line, int column, bool isSolutionFile, bool isMultiMethodBreakpoint)
    {
      Lifetime = lifetime;
      IsSolutionFile = isSolutionFile;
      FileName = fileName;
      // The private setters of Column and Line write the original values, so the constructor never
      // touches the adjusted fields.
      Column = column;
      Line = line;
      IsMultiMethodBreakpoint = isMultiMethodBreakpoint;
    }

    internal void SetAdjustedColumn(int newColumn)
    {
      myAdjustedColumn = newColumn;
    }

    internal void SetAdjustedLine(int newLine)
    {
      myAdjustedLine = newLine;
    }

    public override string ToString()
    {
      return $"{FileName.Path}:{Line},{Column}";
    }
  }
}
