/*
 * Compiles a small C# method once, reads its sequence points from the produced PDB, and checks two
 * users of them. One is the step range computed around an IL offset. The other is the manager that
 * moves active statements to their new IL offsets after an edit-and-continue delta. OpenAdd gives
 * each test the symbol reader and the Add method. The remapping tests feed deltas through Update,
 * then query by module id, method token, thread, old IL offset and method version.
 */
using System;
using System.Linq;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using Debugger.Common.Tests;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Win32.Enc;
using Mono.Debugging.Win32.Utils;
using Xunit;

namespace Mono.Debugging.Win32.Tests
{
  /// <summary>Sequence points of a built method: the step range around an IL offset and the EnC remapping of an active statement.</summary>
  public class EncTests
  {
    internal const string Source =
@"namespace Sample
{
  public class Calc
  {
    public int Add(int a, int b)
    {
      var sum = a + b;
      sum = sum * 2;
      return sum;
    }
  }
}
";

    /// <summary>
    /// Static, so the assembly is compiled once and shared by every OpenAdd call.
    /// </summary>
    internal static readonly TestAssemblyBuilder.Built Built = TestAssemblyBuilder.Build("EncSample", Source);

    internal static (IManagedSymbolReader reader, IManagedSymbolMethod method) OpenAdd()
    {
      var paths = new PathResolutionManager(Enumerable.Empty<ISymbolToUserPathResolver>());
      var data = new SymManagedReaderFactory(Lifetime.Eternal).CreateManagedSymbolReaderForAssembly(Lifetime.Eternal,
        FileSystemPath.Parse(Built.DllPath), DebugSymbolsKind.Pdb, null, paths);
      // The symbol method is looked up by token, so the token of Calc.Add is first read from the
      // DLL's metadata; the loader is disposed once the token is known.
      uint token;
      using (var loader = new MetadataLoader())
        token = loader.LoadFrom(FileSystemPath.Parse(Built.DllPath)).GetTypes().Single(t => t.Name == "Calc")
          .GetMethods().Single(m => m.Name == "Add").Token.Value;
      return (data.Reader, data.Reader.GetMethod(token));
    }

    [Fact]
    public void StepRangeRunsFromThePointAtOrBeforeTheOffsetToTheNextOne()
    {
      var (_, method) = OpenAdd();
      var points = method.SequencePoints;
      Assert.True(points.Count >= 3);
      // An offset one past a sequence point still belongs to that point: the range starts at it
      // and ends at the next point's offset.
      var range = StepperUtils.GetCurrentSequencePoint(method, (uint) points[1].Offset + 1).Value;
      Assert.Equal((uint) points[1].Offset, range.startOffset);
      Assert.Equal((uint) points[2].Offset, range.endOffset);

      // The last point has no next one, so its range ends at uint.MaxValue; a null method gives no
      // range at all.
      var last = StepperUtils.GetCurrentSequencePoint(method, (uint) points[points.Count - 1].Offset).Value;
      Assert.Equal(uint.MaxValue, last.endOffset);
      Assert.Null(StepperUtils.GetCurrentSequencePoint(null, 0));
    }

    [Fact]
    public void ActiveStatementMovesToTheNewStatement()
    {
      var (reader, method) = OpenAdd();
      var target = method.SequencePoints.First(p => p.StartLine == 8 && !p.IsHidden);
      var next = method.SequencePoints.First(p => p.Offset > target.Offset);
      var mvid = Guid.NewGuid();
      const int threadId = 7;
      // The statement ran at [2, 50] of version 1; the delta says it is now line 8.
      var delta = new ActiveStatementDelta(mvid, new InstructionId(new ActiveMethod(mvid, method.Token, 1u), 2, 50),
        new PositionSpan(target.StartLine, target.StartColumn, target.EndLine, target.EndColumn),
        ActiveStatementFlags.IsLeafFrame | ActiveStatementFlags.MethodUpToDate, threadId);

      var manager = new ActiveStatementsRemappingManager();
      Assert.True(manager.Update(delta, reader));
      Assert.True(manager.ContainsKey(mvid, method.Token, threadId));

      // Queried at the old start offset 2 of version 1, the frame maps exactly to the new
      // statement's first IL offset and keeps its leaf flag.
      Assert.True(manager.TryGetNewRemappingData(mvid, method.Token, threadId, 2, 1, out var atStart));
      Assert.Equal(target.Offset, atStart.NewIlOffset);
      Assert.True(atStart.IsLeaf);
      // Inside a range of another length the frame resumes at the end of the new statement.
      Assert.True(manager.TryGetNewRemappingData(mvid, method.Token, threadId, 3, 1, out var inside));
      Assert.Equal(next.Offset, inside.NewIlOffset);
      Assert.True(manager.TryGetNewPositionSpan(mvid, method.Token, threadId, 4, 1, out var span));
      Assert.Equal(8, span.StartLine);

      // Once the frame is marked non-leaf, the same query yields one less than the next point's
      // offset, which is the last IL byte before the next statement, and IsLeaf turns false.
      manager.TrySetIsNonLeaf(mvid, method.Token, threadId, 2, 1);
      Assert.True(manager.TryGetNewRemappingData(mvid, method.Token, threadId, 2, 1, out var nonLeaf));
      Assert.Equal(next.Offset - 1, nonLeaf.NewIlOffset);
      Assert.False(nonLeaf.IsLeaf);

      // Version 2 has no remapping recorded.
      Assert.False(manager.TryGetNewRemappingData(mvid, method.Token, threadId, 2, 2, out _));
      // Removing the thread drops its entry for this method.
      manager.RemoveAtThread(threadId);
      Assert.False(manager.ContainsKey(mvid, method.Token, threadId));
    }

    [Fact]
    public void LaterDeltaMovesOnlyItsOwnActiveStatement()
    {
      var (reader, method) = OpenAdd();
      var points = method.SequencePoints.Where(p => !p.IsHidden).ToList();
      var mvid = Guid.NewGuid();
      const int threadId = 7;
      // Every delta here uses version 1 and the one-offset form of InstructionId; only the old
      // offset, the target point and the flags change between them.
      ActiveStatementDelta Delta(int oldOffset, IManagedSequencePoint target, ActiveStatementFlags flags) =>
        new ActiveStatementDelta(mvid, new InstructionId(new ActiveMethod(mvid, method.Token, 1u), oldOffset),
          new PositionSpan(target.StartLine, target.StartColumn, target.EndLine, target.EndColumn), flags, threadId);

      // Two frames of version 1 (a recursion) stand on the first and the second statement.
      var manager = new ActiveStatementsRemappingManager();
      // Both of these updates carry MethodUpToDate and map each frame onto its own statement.
      Assert.True(manager.Update(Delta(points[1].Offset, points[1], ActiveStatementFlags.NonLeafFrame | ActiveStatementFlags.MethodUpToDate), reader));
      Assert.True(manager.Update(Delta(points[2].Offset, points[2], ActiveStatementFlags.IsLeafFrame | ActiveStatementFlags.MethodUpToDate), reader));
      // A later delta, while the frames still run version 1, moves the second one to the third statement.
      Assert.True(manager.Update(Delta(points[2].Offset, points[3], ActiveStatementFlags.IsLeafFrame), reader));

      // The later delta changed only the frame at points[2]: the frame at points[1] still maps to
      // its own line, and the other maps to the line of points[3].
      Assert.True(manager.TryGetNewPositionSpan(mvid, method.Token, threadId, points[1].Offset, 1, out var first));
      Assert.Equal(points[1].StartLine, first.StartLine);
      Assert.True(manager.TryGetNewPositionSpan(mvid, method.Token, threadId, points[2].Offset, 1, out var second));
      Assert.Equal(points[3].StartLine, second.StartLine);
    }
  }
}
