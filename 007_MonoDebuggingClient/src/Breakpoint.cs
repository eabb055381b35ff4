/*
 * Describes a source breakpoint by file, line and column. An adjusted line or column can be set
 * internally, and once set it replaces the original in Line, Column, Presentation and ToString.
 * OriginalLine and OriginalColumn keep the values given to the constructor.
 */
using System;
using JetBrains.Util;


namespace Mono.Debugging.Client
{
    [Serializable]
    public class Breakpoint : BreakEvent
    {
        public bool IsSolutionFile { get; }
        public FileSystemPath FileName { get; }

        private int myLine;
        public int OriginalColumn { get; private set; }

        public int OriginalLine => myLine;

        public bool IsMultiMethodBreakpoint { get; }

        /// <summary>
        /// The value -1 means "not adjusted", so the getters fall back to the original value.
        /// Passing -1 to SetAdjustedLine or SetAdjustedColumn therefore reverts to the original.
        /// </summary>
        private int myAdjustedColumn = -1;
        private int myAdjustedLine = -1;

        public int Column {
            get => myAdjustedColumn == -1 ? OriginalColumn : myAdjustedColumn;
            private set => OriginalColumn = value;
        }

        public int Line {
            get => myAdjustedLine == -1 ? myLine : myAdjustedLine;
            private set => myLine = value;
        }

        public Breakpoint(FileSystemPath fileName, int line, int column, bool isSolutionFile, bool isMultiMethodBreakpoint)
        {
            IsSolutionFile = isSolutionFile;
            FileName = fileName;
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

        /// <summary>
        /// Uses the adjusted Line when one is set, not OriginalLine.
        /// </summary>
        public override string Presentation() => $"{FileName.Name},{Line}";

        public override string ToString() => $"{FileName.Name}:{Line},{Column}";
    }
}
