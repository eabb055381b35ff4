/*
 * Adapts a soft-debugger MethodMirror to IManagedSymbolMethod. The class is nested in the document
 * class, so each method points back to the document that created it. Sequence points are built
 * from the mirror's Locations the first time they are read, then cached. Each point wraps one
 * Location and turns its -1 end markers into usable bounds. The kickoff method, state-machine
 * scopes and async stepping data are always null.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using Mono.Debugger.Soft;
using Mono.Debugging.Soft.MdbSymbols;

namespace Mono.Debugging.Soft.SoftDebuggerManagedSymbols
{
  public partial class SoftDebuggerManagedSymbolDocument
  {
    private class SoftDebuggerManagedSymbolMethod : IManagedSymbolMethod
    {
      private readonly MethodMirror myMethodMirror;
      private readonly SoftDebuggerManagedSymbolDocument myDocument;
      private IReadOnlyList<IManagedSequencePoint> mySequencePoints;

      public uint Token => (uint)myMethodMirror.MetadataToken;

      public uint? KickoffMethod => null;
      public IReadOnlyList<IManagedSymbolDocument> Documents => myDocument.WrapInArray();
      
      /// <summary>
      /// Built on first read and cached in mySequencePoints, so Locations is queried once per
      /// method and later reads return the same array.
      /// </summary>
      public IReadOnlyList<IManagedSequencePoint> SequencePoints => mySequencePoints ?? (mySequencePoints =
        myMethodMirror.Locations.Select(x => new SoftDebuggerManagedSequencePoint(x, myDocument)).ToArray());
      public IManagedLocalScope RootScope { get; }
      public StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes => null;
      public AsyncMethodSteppingInformationData AsyncMethodSteppingInformation => null;

      public SoftDebuggerManagedSymbolMethod([NotNull] MethodMirror methodMirror, [NotNull] SoftDebuggerManagedSymbolDocument document)
      {
        myMethodMirror = methodMirror;
        myDocument = document;
        RootScope = new ManagedMdbLocalScopeDummy(this);
      }

      public override string ToString()
      {
        return this.GetPresentation();
      }

      private class SoftDebuggerManagedSequencePoint : ManagedSequencePoint
      {
        private readonly Location myLocation;
        /// <summary>
        /// A sequence point with this line belongs to code hidden from the debugger
        /// </summary>
        private const int hiddenSequencePointLine = 0xfeefee;

        public override int StartLine => myLocation.LineNumber;
        /// <summary>
        /// An end line of -1 means the location gives none, so the point collapses to one line:
        /// start 12 and end -1 give EndLine 12.
        /// </summary>
        public override int EndLine => myLocation.EndLineNumber == -1 ? StartLine : myLocation.EndLineNumber;
        public override int StartColumn => myLocation.ColumnNumber;
        /// <summary>
        /// A missing end column (-1) becomes int.MaxValue, so the point reaches the end of its
        /// line.
        /// </summary>
        public override int EndColumn => myLocation.EndColumnNumber == -1 ? int.MaxValue : myLocation.EndColumnNumber;
        public override int Offset => myLocation.ILOffset;
        /// <summary>
        /// Either end matching the marker makes the point hidden; because EndLine falls back to
        /// StartLine, a marker start line with end -1 is hidden too.
        /// </summary>
        public override bool IsHidden => StartLine == hiddenSequencePointLine || EndLine == hiddenSequencePointLine;
        public override IManagedSymbolDocument Document { get; }

        public SoftDebuggerManagedSequencePoint([NotNull] Location location, [NotNull] SoftDebuggerManagedSymbolDocument document)
        {
          myLocation = location;
          Document = document;
        }
      }
    }
  }
}
