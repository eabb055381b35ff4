/*
 * Writes a small C# source file into a folder, builds a CoverageHost on it and runs a fixed
 * sequence of demonstrations, each printed under its own section heading. The sequence covers
 * usage tracking, filters, two test runs under continuous-testing coverage, snapshot presentation
 * state, document edits and statement ranges, the coverage node under a caret, common path roots,
 * forgetting edits after builds, and session synchronization. The order matters: RunTests binds
 * the workspace that every later step reads through host.Workspace. The document from
 * ShowDocumentsAndRanges is reused by the caret and build steps, and the session from RunTests is
 * closed last. Notifications are collected throughout and printed at the end with the workspace
 * log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentModel;
using JetBrains.DocumentModel.Impl;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesPresenters;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesQuantizers;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.dotCover.Workspace.Contract.SourceCodeMapping;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.DeclaredElements;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest.v1;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.UsageStatistics;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace Coverage
{
  /// <summary>
  /// Does the IDE's part for the coverage interactive core (013) and IDE core (021) on a solution of its own, written
  /// to the folder given (default: a new temporary one): usage tracking, filters, a unit-test run under coverage,
  /// document edits and the statement ranges that follow them, the coverage node under a caret, path roots, forgetting
  /// edits after a build, and the notifications.
  /// </summary>
  public static class Program
  {
    /// <summary>
    /// Statement searches these lines and the caret step searches the document for snippets of this
    /// text, so any change to it moves every computed position.
    /// </summary>
    public const string SourceText =
      "namespace Demo\n{\n  public class Calc\n  {\n    public int Add(int a, int b)\n    {\n      var total = a + b;\n      return total;\n    }\n\n" +
      "    public int Twice(int x)\n    {\n      System.Func<int, int> doubler = v => v * 2;\n      return doubler(x);\n    }\n  }\n}\n";

    public static int Main(string[] args)
    {
      // Without an argument a new temp folder is used, named with the first 8 of the 32 hex digits
      // of a GUID in N format, for example coverage-example-3f2a9c1b.
      var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "coverage-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
      var sourceFile = FileSystemPath.Parse(Path.Combine(folder, "src", "Calc", "Calc.cs"));
      Directory.CreateDirectory(sourceFile.Directory.FullPath);
      // Written before the host exists, so the file on disk holds the unedited text the first
      // checksum is taken from.
      File.WriteAllText(sourceFile.FullPath, SourceText);

      using (var host = new CoverageHost(folder, "Calc"))
      {
        var notifications = new System.Collections.Generic.List<string>();
        // The list is locked both when the handler adds to it and when Main prints it. Each entry
        // is "+ " or "- " followed by the pair's two values.
        host.NotificationsSink.Notifications.AddRemove.Advise(Lifetime.Eternal, args =>
        {
          lock (notifications) notifications.Add((args.IsAdding ? "+ " : "- ") + args.Value.First + ": " + args.Value.Second);
        });
        // The Calc project gets this program's assembly location as its path; Calc.Tests gets
        // none.
        host.Solution.AddProject(new Project("Calc", "Calc", FileSystemPath.Parse(typeof(Program).Assembly.Location)));
        host.Solution.AddProject(new Project("Calc.Tests", "Calc.Tests"));
        ShowUsageTracking(host);
        ShowFilters(host);
        var session = RunTests(host);
        ShowSnapshotState(host);
        var document = ShowDocumentsAndRanges(host, sourceFile);
        ShowCoverageNodeUnderCaret(host, document);
        ShowRoots(host, sourceFile);
        ShowForgettingAfterBuild(host, document, sourceFile);
        ShowSessionsSync(host, session);
        Section("Notifications");
        lock (notifications)
          foreach (var notification in notifications)
            Console.WriteLine(notification);
        Console.WriteLine("workspace log:");
        // Workspace is null until a run binds one; by this point RunTests has done so.
        foreach (var entry in host.Workspace.Log)
          Console.WriteLine("  " + entry);
      }

      return 0;
    }

    private static void Section(string title) => Console.WriteLine(Environment.NewLine + "== " + title);

    private static void ShowUsageTracking(CoverageHost host)
    {
      Section("Usage tracking (013)");
      // Each duration is mapped to an interval by the quantizer named
      // ExponentialWithInitialStepHundred and shown in seconds. 37 goes through LinearWithStepTen
      // and is shown without units.
      var seconds = SharedParameterValuesPresenters.MillisecondsToSeconds;
      foreach (var milliseconds in new ulong[] {40, 1234, 25000})
        Console.WriteLine("{0} ms -> {1}", milliseconds,
          seconds.GetIntervalPresentation(SharedParameterValuesQuantizers.ExponentialWithInitialStepHundred.GetInterval(milliseconds)));
      Console.WriteLine("37 -> {0}",
        SharedParameterValuesPresenters.ValuesWithoutUnits.GetIntervalPresentation(SharedParameterValuesQuantizers.LinearWithStepTen.GetInterval(37)));
      host.ActivityTracker.TrackAction("Example.Start", null);
      Console.WriteLine("send activity logs: {0} (nothing is queued or sent while off)",
        host.Settings.BindToContextTransient(JetBrains.Application.Settings.ContextRange.ApplicationWide).GetValue((FeedbackSettings s) => s.SendActivityLogs));
    }

    private static void ShowFilters(CoverageHost host)
    {
      Section("Filters (013)");
      var settings = host.Settings.BindToContextTransient(JetBrains.Application.Settings.ContextRange.ApplicationWide);
      // The application filters are printed before and after the settings change, so the output
      // shows whether they follow the settings.
      Console.WriteLine("no filter set, application filters: " + host.ApplicationFilters.GetCoverageFilters());
      // Three filter lines separated by \n, the middle one starting with #. The attribute filters
      // get a single attribute type name.
      settings.SetValue((CoverageFilterSettings s) => s.CoverageFilters, "+Calc*;*;*\n#+Other;*;*\n-Calc;Demo.Generated*;*");
      settings.SetValue((CoverageFilterSettings s) => s.AttributeFilters, "System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute");
      Console.WriteLine("application filters: " + host.ApplicationFilters.GetCoverageFilters());
      Console.WriteLine("unit-testing filters: {0}; {1}", host.UnitTestingFilters.GetCoverageFilters(), host.UnitTestingFilters.GetAttributeFilters());
      // Printed before and after the setting changes, to show whether WorkspaceHostParameters
      // follows the settings.
      Console.WriteLine("workspace host debug mode: " + host.WorkspaceHostParameters.DebugModeEnabled);
      settings.SetValue((GeneralSettingsKey s) => s.EnableWorkspaceHostDebugInternal, true);
      Console.WriteLine("workspace host debug mode after the setting: " + host.WorkspaceHostParameters.DebugModeEnabled);
      // Switched on here without printing it, so every later step runs with snapshot files mapping
      // enabled.
      settings.SetValue((GeneralSettingsKey s) => s.EnableSnapshotFilesMapping, true);
    }

    /// <summary>
    /// Every call makes a new Project object for the id, with a null first argument and the net48
    /// framework, and sets the given strategy on the element.
    /// </summary>
    private static UnitTestElement Element(string project, string id, UnitTestElementKind kind, UnitTestElement parent, IUnitTestRunStrategy strategy) =>
      new UnitTestElement(new UnitTestElementId(null, new Project(project, project), TargetFrameworkId.Create("net48"), id), kind, parent) {RunStrategy = strategy};

    private static JetBrains.ReSharper.UnitTestFramework.Session.UnitTestSession RunTests(CoverageHost host)
    {
      Section("Unit-test run under continuous-testing coverage (021)");
      var strategy = new OutOfProcessStrategy();
      var fixture = Element("Calc.Tests", "Demo.CalcTests", UnitTestElementKind.TestContainer, null, strategy);
      var add = Element("Calc.Tests", "Demo.CalcTests.Add", UnitTestElementKind.Test, fixture, strategy);
      var twice = Element("Calc.Tests", "Demo.CalcTests.Twice", UnitTestElementKind.Test, fixture, strategy);
      // One session holds the fixture and both tests for both runs. Its lifetime bounds the
      // launches and the subscription made below.
      var session = host.Sessions.CreateSession("session-1", "Calc tests");
      foreach (var element in new IUnitTestElement[] {fixture, add, twice})
        session.Elements.Add(element);

      // Two runs. Only the first prints the workspace binding, the missing coverage and the
      // snapshot groups; only the second connects a preloaded runner's agent.
      for (var runNumber = 1; runNumber <= 2; runNumber++)
      {
        // Each iteration makes a new launch and run, both on the same session and host provider.
        var launch = new UnitTestLaunch(session.Lifetime, "launch-" + runNumber, host.Solution, host.ContinuousTestingHostProvider) {Session = session};
        var run = launch.AddRun("run-" + runNumber, strategy, null, fixture, add, twice);
        var controller = host.ContinuousTestingHostProvider.CreateHostController(launch);
        // The stage status is set before PrepareForRun. Wait blocks until the preparation
        // finishes.
        launch.StageStatus.Value = UnitTestLaunchStageStatus.ConfigureRunStrategy;
        Console.WriteLine("run {0}: controller {1} for host {2}; licence evaluation uses: {3}", runNumber, controller.GetType().Name, controller.HostId, host.Evaluation.Uses);
        controller.PrepareForRun(run).Wait();
        if (runNumber == 1)
        {
          // Backslashes become slashes so that Path can split Windows-style paths on any platform.
          // The grandparent folder's name is printed with "/Snapshot/" and the index file name:
          // C:\c\ws1\Snapshot\idx gives ws1/Snapshot/idx.
          Console.WriteLine("workspace bound; cumulative snapshot: " + Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(host.Workspace.SnapshotIndexFile.Replace('\\', '/')))) +
                            "/Snapshot/" + Path.GetFileName(host.Workspace.SnapshotIndexFile));
          // Waits, for at most 10 s, until coverage information exists and Twice is reported as
          // missing it.
          CoverageHost.WaitUntil(() => host.MissingCoverage.CoverageInfoExists.Value && host.MissingCoverage.TestCoverageInfoIsMissing(session, twice));
          Console.WriteLine("tests missing coverage: " + string.Join(", ", new[] {add, twice}.Where(t => host.MissingCoverage.TestCoverageInfoIsMissing(session, t))));
          Console.WriteLine("snapshot group -> test ids:");
          foreach (var group in host.GroupsInfo.GetRawSnapshotGroupNamesToElementIdsMap(run))
            Console.WriteLine("  {0} -> {1}", group.Key, string.Join(", ", group.Value.Select(id => id.ToString())));
        }

        var clientController = controller.GetClientControllerInfo(run);
        Console.WriteLine("client controller: {0} from {1}", clientController.TypeName, clientController.CodeBase.Name);
        if (runNumber == 2)
        {
          // The preloaded runner's id is the last space-separated word in the arguments of the
          // latest /bin/sh start. The agent connects with a channel carrying that id, and the
          // printed result says whether it was claimed.
          var preloadedRunnerId = host.Profiler.Started.Last(configuration => configuration.Executable == "/bin/sh").Arguments.Split(' ').Last();
          host.AgentEvents.RunContinued.Advise(session.Lifetime, pair => Console.WriteLine("run {0} goes on with the agent of the preloaded runner", pair.First));
          Console.WriteLine("the agent of preloaded runner {0} connects: claimed {1}", preloadedRunnerId, host.AgentEvents.OnAgentConnected(preloadedRunnerId, new RemoteChannel(preloadedRunnerId)));
        }

        // Counting the starts first lets Skip print only the starts this run added.
        var started = host.Profiler.Started.Count;
        controller.StartProcess(run, new ProcessStartInfo("/bin/sleep", "0.2") {WorkingDirectory = host.Folder.FullPath}).Wait();
        Console.WriteLine("started under the profiler: " + string.Join("; ", host.Profiler.Started.Skip(started)));

        // A copy is needed because a for loop has one variable for all its iterations; the copy
        // pins this run's number for the lambda.
        var runNumberCopy = runNumber;
        // Each run waits for its own raw snapshot entry: run 2 waits until the log holds at least
        // two "added 1 raw snapshot" entries, then until the workspace is idle.
        CoverageHost.WaitUntil(() => host.Workspace.Log.Count(entry => entry.StartsWith("added 1 raw snapshot")) >= runNumberCopy);
        host.Workspace.WhenIdle().Wait();
      }

      // If Add still lacks coverage when the 10 s wait runs out, "Add" is printed instead of
      // "none".
      Console.WriteLine("tests missing coverage after the runs: " +
                        (CoverageHost.WaitUntil(() => !host.MissingCoverage.TestCoverageInfoIsMissing(session, add)) ? "none" : "Add"));

      // A vstest case for Add, with a source path, an executor URI and a full name. It is mapped
      // to its own element with the .NET Core strategy, and Single requires each group of its run
      // to hold exactly one id.
      var vsTestCase = new TestCase();
      vsTestCase.Properties["TestCase.Source"] = "/missing/Calc.Tests.dll";
      vsTestCase.Properties["TestCase.ExecutorUri"] = "executor://xunit/VsTestRunner2/netcoreapp";
      vsTestCase.Properties["TestCase.FullyQualifiedName"] = "Demo.CalcTests.Add";
      var vsTest = Element("Calc.Tests", "Demo.CalcTests.Add.net8", UnitTestElementKind.Test, null, new DotNetCoreStrategy());
      host.VsTestCases.Add(vsTest, vsTestCase);
      var vsLaunch = new UnitTestLaunch(session.Lifetime, "launch-vstest", host.Solution, host.ContinuousTestingHostProvider);
      var vsRun = vsLaunch.AddRun("run-vstest", new DotNetCoreStrategy(), null, vsTest);
      foreach (var group in host.GroupsInfo.GetRawSnapshotGroupNamesToElementIdsMap(vsRun))
        Console.WriteLine("vstest test case id (SHA-1 of executor, source and name) {0} -> {1}", group.Key, group.Value.Single());
      return session;
    }

    private static void ShowSnapshotState(CoverageHost host)
    {
      Section("Snapshot client model (013)");
      // The container's value is read once; both the presentation state and the navigation service
      // below come from it.
      var container = host.Workspace.SnapshotContainer.Value;
      var presentation = container.GetComponent<ISnapshotPresentationState>();
      Console.WriteLine("flatten namespaces: {0}; grouping: {1}", presentation.FlattenNamespaces.Value, host.Workspace.GroupingEnabled?.ToString() ?? "not set yet");
      // The flag is first set through the settings and then cleared through the property, to show
      // whether each side follows the other. Grouping is printed each time.
      host.Settings.BindToContextTransient(JetBrains.Application.Settings.ContextRange.ApplicationWide)
        .SetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces, true);
      Console.WriteLine("after the setting: flatten namespaces: {0}; grouping: {1}", presentation.FlattenNamespaces.Value, host.Workspace.GroupingEnabled);
      presentation.FlattenNamespaces.Value = false;
      Console.WriteLine("after the property: setting: {0}; grouping: {1}",
        host.Settings.BindToContextTransient(JetBrains.Application.Settings.ContextRange.ApplicationWide).GetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces),
        host.Workspace.GroupingEnabled);
      // .Result blocks until the lookup for node 1 finishes; no second argument is passed.
      Console.WriteLine("navigation to node #1: " + container.GetComponent<ICoverageTreeNavigationService>().TryLocateCoverageNodeInCodeAsync(new CoverageNodeId(1), null).Result);
      // The wait after this polls, for at most 10 s, until the workspace's CoverageFilters is set.
      host.LoadTasks.OnSolutionLoaded();
      CoverageHost.WaitUntil(() => host.Workspace.CoverageFilters != null);
      Console.WriteLine("filters synchronized to the workspace: " + host.Workspace.CoverageFilters);
      Console.WriteLine("path mapping root: " + host.Workspace.PathMappingRoot);
    }

    private static PdbStatementRange Statement(int index, string statementText)
    {
      var lines = SourceText.Split('\n');
      var line = Array.FindIndex(lines, l => l.Contains(statementText));
      var column = lines[line].IndexOf(statementText, StringComparison.Ordinal) + 1;
      return new PdbStatementRange(new StatementId(index), line + 1, column, line + 1, column + statementText.Length);
    }

    /// <summary>
    /// Cuts the statement's text out of the current document by offset and length, with newlines
    /// shown as \n.
    /// </summary>
    private static string Show(IDocument document, StatementTextRange statement) =>
      $"{statement.Id} {statement.Range} \"{document.Buffer.GetText().Substring(statement.Range.StartOffset, statement.Range.Length).Replace("\n", "\\n")}\"";

    private static DocumentImpl ShowDocumentsAndRanges(CoverageHost host, FileSystemPath sourceFile)
    {
      Section("Document edits and statement ranges (021)");
      // The SHA-1 of the file as written, before any edit. The five statements are registered
      // against this checksum.
      var builtChecksum = new DocumentChecksum(HashAlgorithms.Sha1, File.ReadAllBytes(sourceFile.FullPath).Let(bytes => System.Security.Cryptography.SHA1.Create().ComputeHash(bytes)));
      host.Workspace.AddDocumentStatements(sourceFile, new DocumentStatementsInfo(builtChecksum, new[]
      {
        Statement(0, "var total = a + b;"), Statement(1, "return total;"), Statement(2, "System.Func<int, int> doubler = v => v * 2;"),
        Statement(3, "v * 2"), Statement(4, "return doubler(x);")
      }));
      var document = (DocumentImpl) host.DocumentManager.GetOrCreateDocument(new ProjectFile(sourceFile));
      Console.WriteLine("tracking edits: " + host.ChangesTracker.IsTracking.Value);
      // Inserts 14 characters at the start, so every statement of the saved text now begins 14
      // characters later in the document.
      host.Edit(() => document.InsertText(0, "// Calculator\n"));
      // Reads the last saved stamp and lines, then lists each change since that stamp as its old
      // range and new length.
      host.ChangesTracker.TryGetLastSavedState(document, out var savedStamp, out var savedLines);
      Console.WriteLine("saved state: stamp {0}, {1} lines; edits since: {2}", savedStamp, savedLines.Length,
        string.Join(", ", host.ChangesTracker.GetChanges(document, savedStamp.Value).Select(c => $"{c.OldRange}->{c.NewRangeLength} chars")));
      // The saved file is hashed with MD5, SHA-1 and SHA-256 in turn, each hasher disposed after
      // use, and each checksum is looked up in the tracker.
      foreach (var algorithm in new[] {HashAlgorithms.Md5, HashAlgorithms.Sha1, HashAlgorithms.Sha256})
      {
        byte[] checksum;
        using (var hash = ChecksumAlgorithmsHelper.CreateHashAlgorithm(algorithm))
          checksum = hash.ComputeHash(File.ReadAllBytes(sourceFile.FullPath));
        var found = host.ChangesTracker.TryGetDocumentInfoByChecksum(document, new DocumentChecksum(algorithm, checksum), out var stamp, out _);
        Console.WriteLine("checksum of the saved file {0}: state found: {1} (stamp {2})", new DocumentChecksum(algorithm, checksum), found, stamp);
      }

      // Ranges are built for the edited document from the workspace's statements, on the solution
      // lifetime; ExactRanges is printed as the builder reports it.
      var ranges = host.RangesBuilder.TryBuildStatementRanges(host.SolutionLifetime.Lifetime, document, host.Workspace);
      Console.WriteLine("statement ranges on the edited text (exact: {0}):", ranges.ExactRanges);
      foreach (var statement in ranges.GetStatementRanges())
        Console.WriteLine("  " + Show(document, statement));
      StatementRangesChangedEventArgs changed = null;
      // The handler keeps the latest change arguments, and the wait below ends as soon as any
      // arrive.
      ranges.StatementRangesChanged.Advise(Lifetime.Eternal, args => changed = args);
      var text = document.Buffer.GetText();
      // The offset is where "a + b" starts plus its 5 characters, so " + 1" lands right after b
      // and the line reads var total = a + b + 1;.
      host.Edit(() => document.InsertText(text.IndexOf("a + b", StringComparison.Ordinal) + 5, " + 1"));
      host.Edit(() => document.InsertText(text.IndexOf("    public int Twice", StringComparison.Ordinal) + 4, "int Zero() => 0;\n    "));
      CoverageHost.WaitUntil(() => changed != null);
      Console.WriteLine("after two more edits, changed: {0}", string.Join(", ", changed.ChangedStatements.Select(id => id.ToString())));
      foreach (var statement in ranges.GetStatementRanges())
        Console.WriteLine("  " + Show(document, statement));
      return document;
    }

    /// <summary>
    /// Passes a value into a function, so the hashing can sit in the middle of the checksum
    /// expression above.
    /// </summary>
    private static TResult Let<T, TResult>(this T value, Func<T, TResult> function) => function(value);

    private static void ShowCoverageNodeUnderCaret(CoverageHost host, DocumentImpl document)
    {
      Section("Coverage node under the caret (021)");
      // Declaration ranges are found in the current, edited text, so the tree's offsets match the
      // document's.
      var text = document.Buffer.GetText();
      var int32 = new PsiType("System.Int32");
      var lambda = new PsiAnonymousMethod(new IParameter[] {new PsiParameter("v", int32)}, int32);
      var twice = new PsiMethod("Twice", new IParameter[] {new PsiParameter("x", int32)}) {ReturnType = int32};
      var add = new PsiMethod("Add", new IParameter[] {new PsiParameter("a", int32), new PsiParameter("b", int32)}) {ReturnType = int32};
      // Calc has Add and Twice as members and belongs to a module named Calc on net48.
      var calc = new PsiTypeElement(new ClrTypeName("Demo.Calc"), add, twice) {Module = new PsiModule("Calc", TargetFrameworkId.Create("net48"))};
      var file = new PsiFile(text.Length);
      // The class ends right after the last "  }", which is 3 characters. Each method ends after
      // the first "    }" following its start, which is 5 characters.
      var classDeclaration = file.Add(new PsiDeclaration(calc, text.IndexOf("public class", StringComparison.Ordinal), text.LastIndexOf("  }", StringComparison.Ordinal) + 3));
      var addStart = text.IndexOf("public int Add", StringComparison.Ordinal);
      classDeclaration.Add(new PsiDeclaration(add, addStart, text.IndexOf("    }", addStart, StringComparison.Ordinal) + 5));
      var twiceStart = text.IndexOf("public int Twice", StringComparison.Ordinal);
      var twiceDeclaration = classDeclaration.Add(new PsiDeclaration(twice, twiceStart, text.IndexOf("    }", twiceStart, StringComparison.Ordinal) + 5));
      var lambdaStart = text.IndexOf("v => v * 2", StringComparison.Ordinal);
      // The lambda spans exactly "v => v * 2" and sits inside Twice's declaration.
      twiceDeclaration.Add(new PsiDeclaration(lambda, lambdaStart, lambdaStart + "v => v * 2".Length));
      // The file gets the host's PSI services and is registered as the document's file in the
      // host's PSI files.
      file.SetPsiServices(host.Psi);
      ((JetBrains.ReSharper.Psi.Files.PsiFiles) host.Psi.Files).AddDocumentFile(document, file);

      // The expected node is the lambda, the only child of Twice's declaration, and the workspace
      // records it as coverage node 42.
      var expected = JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Psi.PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(twiceDeclaration.Children().Single());
      host.Workspace.AddCoverageNode(expected, new CoverageNodeId(42));
      var container = host.Workspace.SnapshotContainer.Value;
      // Three carets are tried. lambdaStart + 5 falls on the body's v, just past "v => ". The
      // start of "return total" is inside Add, not Twice. Offset 3 lies in the leading //
      // Calculator comment, outside every declaration.
      foreach (var caret in new[] {lambdaStart + 5, text.IndexOf("return total", StringComparison.Ordinal), 3})
      {
        var found = host.CoverageTreeMapper.TryGetCoverageNodeIdByDocumentOffset(new DocumentOffset(document, caret), container, out var nodeId);
        // The source code info of the node under the caret's one-character range is printed next
        // to the mapper's answer, or "no code" when there is none.
        var info = JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Psi.PsiSourceCodeInfoFactory.CreateSourceCodeInfoByTreeNode(
          file.FindNodeAt(new TreeTextRange(new TreeOffset(caret), new TreeOffset(caret + 1))));
        Console.WriteLine("caret {0}: {1} -> {2}", caret, info?.ToString() ?? "no code", found ? nodeId.ToString() : "no node");
      }
    }

    private static void ShowRoots(CoverageHost host, FileSystemPath sourceFile)
    {
      Section("Roots (021)");
      // A file in a sibling folder: src/Calc.Tests/CalcTests.cs next to src/Calc/Calc.cs.
      var other = sourceFile.Directory.Parent / "Calc.Tests" / "CalcTests.cs";
      Console.WriteLine("common root of {0} and {1}: {2}", sourceFile, other, HitBasedRootFinder.FindRoot(new[] {sourceFile.FullPath, other.FullPath}));
      // Windows-style paths are passed as plain strings, so the root finder also runs on backslash
      // separators.
      Console.WriteLine("common root of C:\\work\\app\\a.cs and C:\\work\\app\\b\\c.cs: " + HitBasedRootFinder.FindRoot(new[] {@"C:\work\app\a.cs", @"C:\work\app\b\c.cs"}));
    }

    private static void ShowForgettingAfterBuild(CoverageHost host, DocumentImpl document, FileSystemPath sourceFile)
    {
      Section("Forgetting edits after a whole-solution build (021)");
      // A whole-solution build that fails. After a 300 ms pause the tracker is asked whether edits
      // since stamp 0 are still kept.
      host.Builder.StartBuild(true);
      host.Builder.FinishBuild(hasErrors: true);
      System.Threading.Thread.Sleep(300);
      Console.WriteLine("after a failed build, edits remembered: " + host.ChangesTracker.HasChanges(document, 0));
      // The edited text is saved to disk and the file system tracker is told the file changed,
      // before a second build succeeds. The wait then polls, for at most 10 s, until no edits are
      // remembered.
      File.WriteAllText(sourceFile.FullPath, document.Buffer.GetText());
      host.FileSystemTracker.OnFileChanged(new JetBrains.Application.FileSystemTracker.FileSystemChangeDelta(
        JetBrains.Application.FileSystemTracker.FileSystemChangeType.CHANGED, sourceFile, sourceFile));
      host.Builder.StartBuild(true);
      host.Builder.FinishBuild(hasErrors: false);
      CoverageHost.WaitUntil(() => !host.ChangesTracker.HasChanges(document, 0));
      Console.WriteLine("after the file was saved and a build succeeded, edits remembered: " + host.ChangesTracker.HasChanges(document, 0));
    }

    private static void ShowSessionsSync(CoverageHost host, JetBrains.ReSharper.UnitTestFramework.Session.UnitTestSession session)
    {
      Section("Sessions synchronized to the workspace (021)");
      // Fires SessionsLoaded; the wait lasts until the workspace log has an entry starting with
      // "kept sessions".
      host.Sessions.SessionsLoaded.Fire(JetBrains.Core.Unit.Instance);
      CoverageHost.WaitUntil(() => host.Workspace.Log.Any(entry => entry.StartsWith("kept sessions")));
      // The last element is removed before the session closes. The waits then last until the
      // workspace drops the session's id and goes idle.
      var removed = session.Elements.Last();
      session.Elements.Remove(removed);
      host.Sessions.CloseSession(session);
      CoverageHost.WaitUntil(() => !host.Workspace.Sessions.ContainsKey(session.Id));
      host.Workspace.WhenIdle().Wait();
      // Prints "none" when the workspace keeps no sessions, otherwise their ids.
      Console.WriteLine("sessions in the cumulative snapshot: " + (host.Workspace.Sessions.Count == 0 ? "none" : string.Join(", ", host.Workspace.Sessions.Keys)));
    }

    /// <summary>
    /// A channel that carries only the agent id it was made with.
    /// </summary>
    private class RemoteChannel : IRemoteChannel
    {
      public RemoteChannel(string agentId)
      {
        AgentId = agentId;
      }

      public string AgentId { get; }
    }

    /// <summary>
    /// Has no members; it gives the test elements a strategy object of the out-of-process interface
    /// type.
    /// </summary>
    private class OutOfProcessStrategy : IOutOfProcessUnitTestRunStrategy
    {
    }

    /// <summary>
    /// Also empty; it serves as the .NET Core strategy of the vstest element and its run.
    /// </summary>
    private class DotNetCoreStrategy : IDotNetCoreTestRunStrategy
    {
    }
  }
}
