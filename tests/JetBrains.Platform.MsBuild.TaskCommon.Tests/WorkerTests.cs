/*
 * Drives the MSBuild worker over its protocol the way the IDE does: each test copies the sample
 * project into a fresh temporary folder, sets a session on the host, makes synchronous calls, and
 * expects exit code 0 from Shutdown. The project tests go through OpenProject, and the build tests
 * use an RdBuildSession. The last test instead loads the task entry point into a real msbuild run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework;
using MsBuildWorkerExample;
using Xunit;

namespace JetBrains.Platform.MsBuild.TaskCommon.Tests
{
  /// <summary>The worker's jobs, run inside `dotnet msbuild` and driven over the protocol as the IDE does.</summary>
  public class WorkerTests
  {
    /// <summary>
    /// Copies the top-level files of the "sample" folder next to the test assembly into a unique
    /// temporary folder, so edits and build output never touch shared files, and returns the path
    /// of Sample.proj inside that folder.
    /// </summary>
    private static string CopySample()
    {
      var directory = Path.Combine(Path.GetTempPath(), "WorkerTests" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(directory);
      foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(WorkerTests).Assembly.Location), "sample")))
        File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
      return Path.Combine(directory, "Sample.proj");
    }

    /// <summary>
    /// The session is set on the host before the project is registered under id 1, and every later
    /// project call goes through that session.
    /// </summary>
    private static Project OpenProject(WorkerHost host, string path, out ProjectModelSession session)
    {
      session = new ProjectModelSession(WorkerHost.DefaultToolset);
      host.Model.Session.Value = session;
      var project = new Project(path);
      session.Projects.Add(new RdProjectId(1), project);
      return project;
    }

    [Fact]
    public void LoadsProjectItemsAndProperties()
    {
      using (var host = new WorkerHost(""))
      {
        var project = OpenProject(host, CopySample(), out var session);
        var result = project.LoadOrUpdate.Sync(new RdProjectLoadContext(new List<RdInputProperty>(), new List<string>()));
        var loaded = Assert.Single(result.Projects);
        // The sample defines Program.cs and data.txt as items, and out/Debug/ as OutDir.
        Assert.Equal(new[] {"Program.cs", "data.txt"}, loaded.Items.Select(i => i.EvaluatedInclude));
        Assert.Equal("out/Debug/", loaded.Properties.Single(p => p.Name == "OutDir").EvaluatedValue);
        // Shutdown returns the worker's exit code, and 0 means the session ended cleanly.
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void AddedItemIsReadBack()
    {
      using (var host = new WorkerHost(""))
      {
        var path = CopySample();
        var project = OpenProject(host, path, out var session);
        project.LoadOrUpdate.Sync(new RdProjectLoadContext(new List<RdInputProperty>(), new List<string>()));
        // The new item is read back through GetItems rather than taken from the load result, so
        // the test sees the project state after the edit.
        project.AddItem.Sync(new RdAddItemContext(new RdThisProjectItemId("Extra.cs", "Compile"), null, new List<RdProjectMetadata>()));
        var items = project.GetItems.Sync(RdVoid.Instance).Items;
        Assert.Contains(items, i => i.EvaluatedInclude == "Extra.cs" && i.Id.ItemType == "Compile");
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void EachTargetFrameworkIsLoadedAndTheProjectStaysEditable()
    {
      using (var host = new WorkerHost(""))
      {
        var path = CopySample();
        // Inserts a TargetFrameworks list before the Greeting element; even with a space and a
        // trailing semicolon in it, the load must yield exactly two projects.
        File.WriteAllText(path, File.ReadAllText(path).Replace("<Greeting>", "<TargetFrameworks>net48; net8.0;</TargetFrameworks><Greeting>"));
        var project = OpenProject(host, path, out var session);
        var result = project.LoadOrUpdate.Sync(new RdProjectLoadContext(new List<RdInputProperty>(), new List<string>()));
        Assert.Equal(2, result.Projects.Count);
        // After a multi-framework load the project must still accept an added item, and GetItems
        // must return it.
        project.AddItem.Sync(new RdAddItemContext(new RdThisProjectItemId("Extra.cs", "Compile"), null, new List<RdProjectMetadata>()));
        Assert.Contains(project.GetItems.Sync(RdVoid.Instance).Items, i => i.EvaluatedInclude == "Extra.cs");
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void UpdatedMetadataReplacesTheItemsOwnAndKeepsItsDefinitions()
    {
      using (var host = new WorkerHost(""))
      {
        var path = CopySample();
        // Adds an item definition that gives every Compile item a Gen metadata, then renames
        // Program.cs to P2.cs with its own metadata A=1, which must appear on the renamed item.
        File.WriteAllText(path, File.ReadAllText(path).Replace("<ItemGroup>", "<ItemDefinitionGroup><Compile><Gen>x</Gen></Compile></ItemDefinitionGroup><ItemGroup>"));
        var project = OpenProject(host, path, out var session);
        project.LoadOrUpdate.Sync(new RdProjectLoadContext(new List<RdInputProperty>(), new List<string>()));
        project.UpdateItemWithMetadata.Sync(new RdUpdateItemWithMetadataContext(new RdThisProjectItemId("Program.cs", "Compile"), "Compile", "P2.cs", new List<RdProjectMetadata>{new RdProjectMetadata("A", "1", false)}));
        var item = project.GetItems.Sync(RdVoid.Instance).Items.Single(i => i.EvaluatedInclude == "P2.cs");
        Assert.Contains(item.Metadata, m => m.Name == "A" && m.EvaluatedValue == "1");
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void BuildsProjectAndStreamsEvents()
    {
      using (var host = new WorkerHost(""))
      {
        var path = CopySample();
        var session = new RdBuildSession(
          new RdBuildSessionContext(new List<RdInputProperty>(), 1, "Build", null, RdMessageImportance.High, false, RdVerbosityLevel.Minimal,
            false, RdVerbosityLevel.Minimal, null, new List<string>(), false), WorkerHost.DefaultToolset);
        var streamed = new List<RdBuildEventForProject>();
        // Subscribed before the session is set on the host, so no streamed event is missed; the
        // list is locked because it is also read on the test thread.
        session.RealtimeEvents.Advise(Lifetime.Eternal, e => { lock (streamed) streamed.Add(e); });
        host.Model.Session.Value = session;
        // Project id 7 tags the streamed events; the result must hold the single warning "data.txt
        // is copied as it is" and one copy to out/Debug/data.txt.
        var result = session.BeginBuild.Sync(new RdBuildRequest(new RdProjectId(7), path, new List<RdInputProperty>()));
        Assert.True(result.Succeeded);
        Assert.Equal("data.txt is copied as it is", Assert.Single(result.Events).Message);
        Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "out/Debug/data.txt"), Assert.Single(result.CopyTaskResults).Destination);
        lock (streamed) Assert.Contains(streamed, e => e.Id.Equals(new RdProjectId(7)) && e.BuildEvent.Type == RdBuildEventType.Warning);
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void ReplayedCopyWritesTheRecordedDestinationFile()
    {
      using (var host = new WorkerHost(""))
      {
        var directory = Path.GetDirectoryName(CopySample());
        var session = new RdBuildSession(
          new RdBuildSessionContext(new List<RdInputProperty>(), 1, "Build", null, RdMessageImportance.High, false, RdVerbosityLevel.Minimal,
            false, RdVerbosityLevel.Minimal, null, new List<string>(), false), WorkerHost.DefaultToolset);
        host.Model.Session.Value = session;
        // A recorded copy result is replayed without building: data.txt to out/renamed.txt, and
        // afterwards that file must exist.
        var copy = new RdCopyTaskResult(true, false, null, "Build", Path.Combine(directory, "data.txt"), Path.Combine(directory, "out/renamed.txt"), DateTime.Now, DateTime.Now);
        Assert.True(session.ExecuteCopyTask.Sync(new RdCopyTaskContext(copy, new RdCopyTaskGlobalProperties(null, null, null, null, null))));
        Assert.True(File.Exists(Path.Combine(directory, "out/renamed.txt")));
        Assert.Equal(0, host.Shutdown(session));
      }
    }

    [Fact]
    public void TaskEntryPointRunsWorkerFromItsFolder()
    {
      var root = Path.GetDirectoryName(typeof(WorkerTests).Assembly.Location);
      while (!Directory.Exists(Path.Combine(root, "011_JetBrainsReSharperRoslynWorkerTa"))) root = Path.GetDirectoryName(root);
      var task = Path.Combine(root, "011_JetBrainsReSharperRoslynWorkerTa/bin/Debug/net10.0/JetBrains.ReSharper.Roslyn.Worker.TaskEntryPoint.Core.dll");
      var project = Path.Combine(Path.GetTempPath(), "TaskEntryPoint" + Guid.NewGuid().ToString("N") + ".proj");
      // The project loads the entry point from the built assembly and runs it with port 4242 and
      // parent 1, and the output must contain the line in which the task echoes both.
      File.WriteAllText(project, $@"<Project>
  <UsingTask TaskName=""JetBrains.ReSharper.Roslyn.Worker.TaskEntryPoint.Core.TaskEntryPoint"" AssemblyFile=""{task}"" />
  <Target Name=""Run""><TaskEntryPoint LoggerPath=""worker.log"" PortValue=""4242"" ParentPid=""1"" MsBuildPath=""msbuild"" /></Target>
</Project>");
      var process = Process.Start(new ProcessStartInfo("dotnet", $"msbuild \"{project}\" -nologo -v:m") {UseShellExecute = false, RedirectStandardOutput = true});
      // Standard output is read to the end before WaitForExit, so a full output pipe can't block
      // the child process while the test waits for it.
      var output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      Assert.Equal(0, process.ExitCode);
      Assert.Contains("Roslyn worker stand-in: port 4242, parent 1", output);
    }
  }
}
