/*
 * Takes the project path from the arguments or from a fresh copy of the sample, then uses one
 * WorkerHost to drive the worker in two phases. First a load session is set on the model and the
 * project, registered under id 1, is loaded and listed. Then a build session replaces it, the
 * project with the same id is built while events stream, and the results are listed. The host's
 * worker is then shut down, and the exit code depends only on whether the build succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework;

namespace MsBuildWorkerExample
{
  /// <summary>
  /// Usage: MsBuildWorker.exe [project file]. Without a project, a copy of the sample project is used. Starts the
  /// worker inside `dotnet msbuild`, has it load the project (prints items and properties) and build it (prints the
  /// events as they stream, then the result), and ends the session.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // A given path is made absolute; without one, the sample is copied to the temp folder first.
      var projectPath = args.Length > 0 ? Path.GetFullPath(args[0]) : CopySample();
      using (var host = new WorkerHost(Path.Combine(Path.GetTempPath(), "MsBuildWorker.log")))
      {
        var session = new ProjectModelSession(WorkerHost.DefaultToolset);
        host.Model.Session.Value = session;
        var project = new Project(projectPath);
        // The project must be added to the session under id 1, which the build request below uses
        // again.
        session.Projects.Add(new RdProjectId(1), project);

        // Sync blocks until the worker returns the load result.
        var loaded = project.LoadOrUpdate.Sync(new RdProjectLoadContext(new List<RdInputProperty>(), new List<string>()));
        // A fatal error is only printed; the program still goes on to list whatever was loaded and
        // to build.
        if (loaded.FatalError != null) Console.WriteLine("Load error: " + loaded.FatalError);
        foreach (var rdProject in loaded.Projects)
        {
          Console.WriteLine($"Loaded {Path.GetFileName(projectPath)}: {rdProject.Items.Count} items, {rdProject.Properties.Count} properties");
          foreach (var item in rdProject.Items)
            Console.WriteLine($"  item {item.Id.ItemType} {item.EvaluatedInclude}");
          // Skips imported properties, properties whose names match a set environment variable and
          // properties whose names start with "MSBuild", so mostly the project's own properties
          // are printed.
          foreach (var property in rdProject.Properties.Where(p => !p.IsImported && Environment.GetEnvironmentVariable(p.Name) == null && !p.Name.StartsWith("MSBuild")))
            Console.WriteLine($"  property {property.Name} = {property.EvaluatedValue}");
        }

        var buildSession = new RdBuildSession(
          new RdBuildSessionContext(new List<RdInputProperty>(), 1, "Build", null, RdMessageImportance.High, false, RdVerbosityLevel.Minimal,
            false, RdVerbosityLevel.Minimal, null, new List<string>(), false),
          WorkerHost.DefaultToolset);
        // Both handlers are attached with the eternal lifetime before the build session is handed
        // to the model.
        buildSession.RealtimeEvents.Advise(JetBrains.Lifetimes.Lifetime.Eternal, e => Console.WriteLine($"  event {e.BuildEvent.Type}: {e.BuildEvent.Message}"));
        buildSession.RealtimeOutputEvents.Advise(JetBrains.Lifetimes.Lifetime.Eternal, e => Console.WriteLine($"  output {e.OutputEvent.Message}"));
        // Setting the build session replaces the load session on the model.
        host.Model.Session.Value = buildSession;
        Console.WriteLine("Building...");
        var result = buildSession.BeginBuild.Sync(new RdBuildRequest(new RdProjectId(1), projectPath, new List<RdInputProperty>()));
        Console.WriteLine($"Build {(result.Succeeded ? "succeeded" : "failed")} {result.ErrorMessage}");
        foreach (var e in result.Events)
          Console.WriteLine($"  {e.Type} {Path.GetFileName(e.File)}: {e.Message}");
        foreach (var copy in result.CopyTaskResults)
          Console.WriteLine($"  copied {Path.GetFileName(copy.Source)} -> {copy.Destination}");
        foreach (var item in result.ProjectItems)
          Console.WriteLine($"  input {item.EvaluatedInclude}");

        Console.WriteLine($"Worker exited with {host.Shutdown(buildSession)}");
        // Returns 0 for a successful build and 1 otherwise, whatever exit code the worker
        // reported.
        return result.Succeeded ? 0 : 1;
      }
    }

    private static string CopySample()
    {
      var directory = Path.Combine(Path.GetTempPath(), "MsBuildWorkerSample");
      // Any earlier copy is deleted first, so only the files currently in the sample folder are
      // present.
      if (Directory.Exists(directory)) Directory.Delete(directory, true);
      Directory.CreateDirectory(directory);
      foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample")))
        File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
      return Path.Combine(directory, "Sample.proj");
    }
  }
}
