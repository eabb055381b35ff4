/*
 * Exercises the coverage markup services of a test host against one source file. It covers the
 * changes tracker, which remembers the last saved text, its checksums and the edits made since,
 * and the rule that edits are forgotten only after a clean whole build of the saved text. It also
 * covers statement ranges that follow edits and the updater that shifts, clips, drops and adds
 * them. Further tests map a caret offset through a PSI tree to a coverage node, name members and
 * nested functions, find a root folder for file paths, and drive the path mapping root from a
 * setting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Coverage;
using JetBrains.Application.FileSystemTracker;
using JetBrains.Application.Settings;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentModel;
using TextRange = JetBrains.Util.TextRange;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping;
using JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Psi;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup.PathMapping;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Reader.API;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.DeclaredElements;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util.Dotnet.TargetFrameworkIds;
using Xunit;

namespace JetBrains.dotCover.Ide.Core.Tests
{
  public class DocumentsMarkupTests
  {
    /// <summary>
    /// Hashes the file on disk, not the document, with the given algorithm, which is what the
    /// tracker matches against its recorded saved state.
    /// </summary>
    private static DocumentChecksum FileChecksum(TestHost test, System.Guid algorithm)
    {
      using (var hash = ChecksumAlgorithmsHelper.CreateHashAlgorithm(algorithm))
        return new DocumentChecksum(algorithm, hash.ComputeHash(File.ReadAllBytes(test.SourceFile.FullPath)));
    }

    [Fact]
    public void TrackerRecordsTheSavedStateWithItsChecksumsAndTheEditsSince()
    {
      using (var test = new TestHost())
      using (var tracking = new LifetimeDefinition())
      {
        var tracker = test.Host.ChangesTracker;
        // Tracking starts before the document is opened and edited, so the tracker can record the
        // opened text as the saved state.
        tracker.StartTracking(tracking.Lifetime);
        var document = test.OpenDocument();
        test.Host.Edit(() => document.InsertText(0, "// c\n"));

        foreach (var algorithm in new[] {HashAlgorithms.Md5, HashAlgorithms.Sha1, HashAlgorithms.Sha256})
        {
          // The saved state is found by a checksum of each of the three algorithms, always with
          // stamp 0 and one entry per line of the program text; Split counts an empty last line
          // after a final newline.
          Assert.True(tracker.TryGetDocumentInfoByChecksum(document, FileChecksum(test, algorithm), out var stamp, out var lines));
          Assert.Equal(0, stamp);
          Assert.Equal(Program.SourceText.Split('\n').Length, lines.Length);
        }

        // Inserting the five characters of "// c\n" at offset 0 is recorded as an empty old range
        // 0..0 with a new length of 5.
        var change = tracker.GetChanges(document, 0).Single();
        Assert.Equal(new TextRange(0, 0), change.OldRange);
        Assert.Equal(5, change.NewRangeLength);
        // Changes are asked for from a stamp onward, and after one edit nothing is newer than
        // stamp 1 until the second edit is made.
        Assert.False(tracker.HasChanges(document, 1));
        test.Host.Edit(() => document.InsertText(0, " "));
        Assert.True(tracker.HasChanges(document, 1));
        Assert.True(change.NewModificationStamp == 1 && tracker.GetChanges(document, 1).Single().NewTextIsEmpty);
      }
    }

    [Fact]
    public void ADocumentThatDiffersFromItsFileGetsNoSavedState()
    {
      using (var test = new TestHost())
      using (var tracking = new LifetimeDefinition())
      {
        test.Host.ChangesTracker.StartTracking(tracking.Lifetime);
        var document = test.OpenDocument();
        // The file changes on disk after the document is opened, so the document no longer matches
        // its file; no saved state is kept, yet the edit is still reported as a change since stamp
        // 0.
        File.AppendAllText(test.SourceFile.FullPath, "// changed on disk\n");
        test.Host.Edit(() => document.InsertText(0, "x"));
        Assert.False(test.Host.ChangesTracker.TryGetLastSavedState(document, out _, out _));
        Assert.True(test.Host.ChangesTracker.HasChanges(document, 0));
      }
    }

    [Fact]
    public void EditsAreForgottenOnlyAfterASuccessfulWholeBuildOfTheSavedText()
    {
      using (var test = new TestHost())
      {
        test.Bind();
        var document = test.OpenDocument();
        test.Host.Edit(() => document.InsertText(0, "// c\n"));
        var builder = test.Host.Builder;
        // None of these three builds may clear the edits: a whole build with errors, a partial
        // build without errors, and a whole build without errors while the saved file still lacks
        // the edit.
        foreach (var (whole, errors) in new[] {(true, true), (false, false), (true, false)})
        {
          builder.StartBuild(whole);
          builder.FinishBuild(errors);
          // Waiting for the workspace to go idle, plus a short sleep, gives any reaction to the
          // build time to run before the check.
          test.Host.Workspace.WhenIdle().Wait();
          System.Threading.Thread.Sleep(200);
          Assert.True(test.Host.ChangesTracker.HasChanges(document, 0), $"whole={whole}, errors={errors}");
        }

        // Writing the document's text to the file and reporting the change makes the edited text
        // the saved one, so the next clean whole build may clear the edits.
        File.WriteAllText(test.SourceFile.FullPath, document.Buffer.GetText());
        test.Host.FileSystemTracker.OnFileChanged(new FileSystemChangeDelta(FileSystemChangeType.CHANGED, test.SourceFile, test.SourceFile));
        builder.StartBuild(true);
        builder.FinishBuild(false);
        // The edits are cleared asynchronously, so the condition is awaited rather than checked
        // once.
        Assert.True(CoverageHost.WaitUntil(() => !test.Host.ChangesTracker.HasChanges(document, 0)));
      }
    }

    private static PdbStatementRange Statement(int index, string text)
    {
      var lines = Program.SourceText.Split('\n');
      var line = System.Array.FindIndex(lines, l => l.Contains(text));
      var column = lines[line].IndexOf(text, System.StringComparison.Ordinal) + 1;
      return new PdbStatementRange(new StatementId(index), line + 1, column, line + 1, column + text.Length);
    }

    [Fact]
    public void StatementRangesOfTheBuiltTextFollowTheEdits()
    {
      using (var test = new TestHost())
      {
        test.Bind();
        // Statements are registered under the SHA-1 checksum of the file on disk, which ties them
        // to the document's saved text.
        test.Host.Workspace.AddDocumentStatements(test.SourceFile,
          new DocumentStatementsInfo(FileChecksum(test, HashAlgorithms.Sha1), new[] {Statement(0, "var total = a + b;"), Statement(1, "return total;")}));
        var document = test.OpenDocument();
        test.Host.Edit(() => document.InsertText(0, "// c\n"));

        var ranges = test.Host.RangesBuilder.TryBuildStatementRanges(test.Host.SolutionLifetime.Lifetime, document, test.Host.Workspace);
        string Text(StatementTextRange s) => document.Buffer.GetText().Substring(s.Range.StartOffset, s.Range.Length);
        Assert.True(ranges.ExactRanges);
        // Besides the two recorded statements, which were shifted past the insertion, the inserted
        // comment gets a range of its own and is listed first.
        Assert.Equal(new[] {"// c\n", "var total = a + b;", "return total;"}, ranges.GetStatementRanges().Select(Text));

        StatementRangesChangedEventArgs changed = null;
        ranges.StatementRangesChanged.Advise(Lifetime.Eternal, args => changed = args);
        // The insertion lands right after "a + b", inside statement 0, so only that statement is
        // reported as changed and its range grows by four characters.
        test.Host.Edit(() => document.InsertText(document.Buffer.GetText().IndexOf("a + b", System.StringComparison.Ordinal) + 5, " + 1"));
        Assert.True(CoverageHost.WaitUntil(() => changed != null));
        Assert.Equal(new StatementId(0), changed.ChangedStatements.Single());
        Assert.Equal(new[] {"// c\n", "var total = a + b + 1;", "return total;"}, ranges.GetStatementRanges().Select(Text));
      }
    }

    [Fact]
    public void UpdaterMovesClipsRemovesAndAddsStatements()
    {
      // Each case gets fresh ranges 10..20 and 30..40, because the updater edits the list in
      // place.
      List<StatementTextRange> Ranges() => new List<StatementTextRange>
        {new StatementTextRange(new StatementId(0), new TextRange(10, 20)), new StatementTextRange(new StatementId(1), new TextRange(30, 40))};
      string Apply(List<StatementTextRange> list, TextRange old, int newLength, bool empty, ISet<StatementId> changed)
      {
        // New statement ids come from this counter, which starts at 0 in each call.
        var next = 0;
        StatementRangesUpdater.UpdateStatementRangesList(list, old, newLength, empty, () => next++, changed);
        return string.Join(" ", list);
      }

      var changed = new HashSet<StatementId>();
      // Replacing 12..35 with nothing clips statement 0 to 10..12 and keeps statement 1's part
      // after 35, 35..40, shifted left by 23 to 12..17; both are reported as changed.
      Assert.Equal("#0(10:12) #1(12:17)", Apply(Ranges(), new TextRange(12, 35), 0, true, changed));
      Assert.Equal(2, changed.Count);

      changed.Clear();
      // Inserting 2 characters at 15, inside statement 0, stretches it to 10..22 and shifts
      // statement 1 by 2 to 32..42, yet neither is reported as changed.
      Assert.Equal("#0(10:22) #1(32:42)", Apply(Ranges(), new TextRange(15, 15), 2, true, changed));
      Assert.Empty(changed);

      changed.Clear();
      // Replacing 5..25 with 10 characters covers all of statement 0 (10..20), so it is removed
      // and reported, and statement 1 shifts by 10 - 20 = -10 to 20..30.
      Assert.Equal("#1(20:30)", Apply(Ranges(), new TextRange(5, 25), 10, true, changed));
      Assert.Equal(new StatementId(0), changed.Single());

      changed.Clear();
      // With the fourth argument false, 3 characters inserted at 22, between the statements,
      // become a new statement new#0 at 22..25, statement 1 shifts by 3 to 33..43, and only the
      // new id is reported.
      Assert.Equal("#0(10:20) new#0(22:25) #1(33:43)", Apply(Ranges(), new TextRange(22, 22), 3, false, changed));
      Assert.Equal(new StatementId(0, true), changed.Single());
    }

    /// <summary>
    /// Hand-built PSI tree over a 1000-character file. Type N.C spans 0..500 and holds field f at
    /// 10..40 with a lambda at 20..30, method M at 50..300 and an explicit IDisposable.Dispose at
    /// 310..350. M holds lambdas at 60..70 and 80..90 and local function Local at 100..150, which
    /// has its own lambda at 110..120. Interface N.I spans 600..700, and the lookups below depend
    /// on these offsets.
    /// </summary>
    private class Tree
    {
      private static readonly IType ourInt = new PsiType("System.Int32");

      public Tree()
      {
        IParameter[] Int(string name) => new IParameter[] {new PsiParameter(name, ourInt)};
        Lambda1 = new PsiAnonymousMethod(Int("y"), ourInt);
        Lambda2 = new PsiAnonymousMethod(Int("z"), ourInt);
        FieldLambda = new PsiAnonymousMethod(Int("x"), ourInt);
        Local = new PsiLocalFunction("Local", Int("q"), ourInt);
        var method = new PsiMethod("M", Int("a")) {ReturnType = ourInt};
        var dispose = new PsiMethod("Dispose", new IParameter[0]) {ExplicitlyImplementedInterface = new PsiType("System.IDisposable")};
        var field = new PsiField("f", false);
        // The module name and framework appear in the source code info text as "Lib [net8.0]".
        var type = new PsiTypeElement(new ClrTypeName("N.C"), field, method, dispose) {Module = new PsiModule("Lib", TargetFrameworkId.Create("net8.0"))};
        var @interface = new PsiInterfaceElement(new ClrTypeName("N.I"));
        File = new PsiFile(1000);
        var typeNode = File.Add(new PsiDeclaration(type, 0, 500));
        typeNode.Add(new PsiDeclaration(field, 10, 40)).Add(new PsiDeclaration(FieldLambda, 20, 30));
        var methodNode = typeNode.Add(new PsiDeclaration(method, 50, 300));
        LambdaNode1 = methodNode.Add(new PsiDeclaration(Lambda1, 60, 70));
        LambdaNode2 = methodNode.Add(new PsiDeclaration(Lambda2, 80, 90));
        LocalNode = methodNode.Add(new PsiDeclaration(Local, 100, 150));
        LocalLambdaNode = LocalNode.Add(new PsiDeclaration(new PsiAnonymousMethod(Int("w"), ourInt), 110, 120));
        DisposeNode = typeNode.Add(new PsiDeclaration(dispose, 310, 350));
        InterfaceNode = File.Add(new PsiDeclaration(@interface, 600, 700));
      }

      public PsiAnonymousMethod Lambda1, Lambda2, FieldLambda;
      public PsiLocalFunction Local;
      public PsiFile File;
      public PsiTreeNode LambdaNode1, LambdaNode2, LocalNode, LocalLambdaNode, DisposeNode, InterfaceNode;
    }

    [Fact]
    public void TheCoverageNodeUnderTheCaretIsFoundThroughTheSnapshot()
    {
      using (var test = new TestHost())
      {
        test.Bind();
        var tree = new Tree();
        var document = test.OpenDocument();
        tree.File.SetPsiServices(test.Host.Psi);
        ((JetBrains.ReSharper.Psi.Files.PsiFiles) test.Host.Psi.Files).AddDocumentFile(document, tree.File);
        // Only the second lambda is registered, as coverage node 7.
        test.Host.Workspace.AddCoverageNode(PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.LambdaNode2), new CoverageNodeId(7));
        var container = test.Host.Workspace.SnapshotContainer.Value;

        // Offset 84 lies in the second lambda (80..90) and maps to node 7; 64 lies in the first
        // lambda and 79 in the method between the lambdas, neither of which is registered, and 800
        // lies past the interface's end.
        Assert.True(test.Host.CoverageTreeMapper.TryGetCoverageNodeIdByDocumentOffset(new DocumentOffset(document, 84), container, out var nodeId));
        Assert.Equal(new CoverageNodeId(7), nodeId);
        Assert.False(test.Host.CoverageTreeMapper.TryGetCoverageNodeIdByDocumentOffset(new DocumentOffset(document, 64), container, out _));
        Assert.False(test.Host.CoverageTreeMapper.TryGetCoverageNodeIdByDocumentOffset(new DocumentOffset(document, 79), container, out _));
        Assert.False(test.Host.CoverageTreeMapper.TryGetCoverageNodeIdByDocumentOffset(new DocumentOffset(document, 800), container, out _));
      }
    }

    [Fact]
    public void SourceCodeInfoNamesTheMemberAndThePathOfNestedFunctions()
    {
      var tree = new Tree();
      var second = PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.LambdaNode2);
      // The second lambda in M is lambda#1, counted from 0 in declaration order within the method,
      // so the first one has index 0.
      Assert.Equal("Lib [net8.0] N.C.M System.Int32(System.Int32) / lambda#1 System.Int32(System.Int32)", second.ToString());
      Assert.Equal(0, PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.LambdaNode1).NestedFunctionsPath.Single().Index);

      // A lambda inside a local function gets a two-step path: the local function, then lambda#0
      // counted within it.
      var inLocal = PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.LocalLambdaNode).NestedFunctionsPath;
      Assert.Equal(new[] {"Local System.Int32(System.Int32)", "lambda#0 System.Int32(System.Int32)"}, inLocal.Select(f => f.ToString()));

      // Offset 25 is inside the field's lambda, which is attributed to the constructor, .ctor,
      // with signature System.Void().
      var fieldLambda = PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.File.FindNodeAt(new TreeTextRange(new TreeOffset(25), new TreeOffset(25))));
      Assert.Equal(".ctor", fieldLambda.TypeMemberName);
      Assert.Equal("System.Void()", fieldLambda.MethodSignature);

      Assert.Equal("System.IDisposable", PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.DisposeNode).ExplicitlyImplementedInterfaceSignature);
      // An interface declaration yields no source code info.
      Assert.Null(PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(tree.InterfaceNode));
    }

    [Fact]
    public void TheRootHoldsAlmostAllFiles()
    {
      // With 99 files under /r/src and one elsewhere, /r/src is the root; after ten /r/src files
      // are swapped for /r/other files, 89 of 100 is not enough and the common root /r is chosen
      // instead.
      var files = Enumerable.Range(0, 99).Select(i => $"/r/src/f{i}.cs").Concat(new[] {"/r/other/g.cs"}).ToList();
      Assert.Equal("/r/src", HitBasedRootFinder.FindRoot(files));
      Assert.Equal("/r", HitBasedRootFinder.FindRoot(files.Skip(10).Concat(Enumerable.Range(0, 10).Select(i => $"/r/other/h{i}.cs"))));
      // Backslash paths are split as well, and the result uses the platform's directory separator.
      Assert.Equal("C:/w/app".Replace('/', Path.DirectorySeparatorChar), HitBasedRootFinder.FindRoot(new[] {@"C:\w\app\a.cs", @"C:\w\app\b\c.cs"}));
      // Paths with no common folder, and null input, both give null.
      Assert.Null(HitBasedRootFinder.FindRoot(new[] {"a/x.cs", "b/y.cs"}));
      Assert.Null(HitBasedRootFinder.FindRoot(null));
    }

    private class RootConsumer : IPathMappingRootConsumer
    {
      public List<string> Roots { get; } = new List<string>();

      /// <summary>
      /// Records every root it is given, in order, including null.
      /// </summary>
      public void SetPathMappingRoot(string pathMappingRoot) => Roots.Add(pathMappingRoot);
    }

    [Fact]
    public void ThePathMappingRootIsTheSolutionFolderWhileMappingIsOn()
    {
      using (var test = new TestHost())
      using (var lifetime = new LifetimeDefinition())
      {
        var consumer = new RootConsumer();
        test.Host.PathMappingRootProvider.RegisterPathMappingRootConsumer(lifetime.Lifetime, consumer);
        var settings = test.Host.Settings.BindToContextTransient(ContextRange.ApplicationWide);
        // Turning mapping on pushes the solution folder to the consumer, and turning it off pushes
        // null.
        settings.SetValue((GeneralSettingsKey s) => s.EnableSnapshotFilesMapping, true);
        settings.SetValue((GeneralSettingsKey s) => s.EnableSnapshotFilesMapping, false);
        Assert.Equal(new[] {test.Host.Folder.FullPath, null}, consumer.Roots);
      }
    }
  }
}
