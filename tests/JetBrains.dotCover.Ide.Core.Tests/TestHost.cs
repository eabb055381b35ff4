/*
 * Gives each test a CoverageHost on a solution of its own: it writes src/Calc.cs from
 * Program.SourceText into a fresh temporary folder, lets a callback seed that folder, then starts
 * the host and adds a Calc project. Tests then call Bind or WaitForSnapshot to wait for a usable
 * snapshot, build elements with Element, and dispose the host, which also deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Coverage;
using JetBrains.DocumentModel.Impl;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.dotCover.Ide.Core.Tests
{
  /// <summary>
  /// The example's host on a solution of its own with Calc.cs, in a temporary folder.
  /// </summary>
  public sealed class TestHost : IDisposable
  {
    /// <param name="prepare">Called with the folder before the host starts.</param>
    public TestHost(Action<string> prepare = null)
    {
      // The "N" format is 32 hex digits without dashes, so each host gets a folder of its own.
      var folder = Path.Combine(Path.GetTempPath(), "coverage-test-" + Guid.NewGuid().ToString("N"));
      SourceFile = FileSystemPath.Parse(Path.Combine(folder, "src", "Calc.cs"));
      Directory.CreateDirectory(SourceFile.Directory.FullPath);
      File.WriteAllText(SourceFile.FullPath, Program.SourceText);
      // Runs before the host is created, so anything it writes is already present when the host
      // starts.
      prepare?.Invoke(folder);
      Host = new CoverageHost(folder, "Calc");
      Host.Solution.AddProject(new Project("Calc", "Calc"));
    }

    public CoverageHost Host { get; }
    public FileSystemPath SourceFile { get; }

    public DocumentImpl OpenDocument() => (DocumentImpl) Host.DocumentManager.GetOrCreateDocument(new ProjectFile(SourceFile));

    public void Bind()
    {
      // Blocks until the binding task completes, then waits for the bound workspace's snapshot to
      // open.
      Host.WorkspaceController.BindToWorkspaceAsync(Host.WorkspaceFactory).Wait();
      WaitForSnapshot();
    }

    public void WaitForSnapshot()
    {
      // The ?. makes a host with no workspace yet read as not ready instead of throwing.
      Assert(CoverageHost.WaitUntil(() => Host.Workspace?.SnapshotContainer.Value != null), "snapshot opened");
    }

    /// <summary>
    /// Every element belongs to a Calc.Tests project targeting net48 and, unless a strategy is
    /// given, runs out of process.
    /// </summary>
    public static UnitTestElement Element(string id, UnitTestElementKind kind, UnitTestElement parent = null, IUnitTestRunStrategy strategy = null) =>
      new UnitTestElement(new UnitTestElementId(null, new Project("Calc.Tests", "Calc.Tests"), TargetFrameworkId.Create("net48"), id), kind, parent)
        {RunStrategy = strategy ?? new OutOfProcessStrategy()};

    /// <summary>
    /// Used with WaitUntil, whose false result means the wait ran out, hence the "Timed out
    /// waiting" message.
    /// </summary>
    public static void Assert(bool condition, string what)
    {
      if (!condition) throw new Xunit.Sdk.XunitException("Timed out waiting: " + what);
    }

    public void Dispose()
    {
      // The host is disposed before its folder is deleted.
      Host.Dispose();
      try
      {
        Directory.Delete(Host.Folder.FullPath, true);
      }
      catch (IOException)
      {
        // A runner that was just killed may still be writing its snapshot there.
      }
    }

    /// <summary>
    /// Marks elements as run out of process; it has no members.
    /// </summary>
    public class OutOfProcessStrategy : IOutOfProcessUnitTestRunStrategy
    {
    }
  }
}
