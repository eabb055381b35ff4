/*
 * Covers two build-rule helpers. CopyTaskParser turns a copy message into source and destination
 * paths resolved against the project's folder, and it returns null for messages that don't match.
 * The import test evaluates a project in the worker's edit-properties session and checks which
 * build files the evaluation followed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Util;
using JetBrains.Platform.MsBuildModel;
using MsBuildWorkerExample;
using Xunit;

namespace JetBrains.Platform.MsBuild.TaskCommon.Tests
{
  public class RulesTests
  {
    [Fact]
    public void CopyMessagesGiveSourceAndDestinationOfExistingFiles()
    {
      var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
      File.WriteAllText(Path.Combine(directory, "a.txt"), "a");
      Directory.CreateDirectory(Path.Combine(directory, "out"));
      File.WriteAllText(Path.Combine(directory, "out", "a.txt"), "a");
      var project = new MsBuildPath(Path.Combine(directory, "p.proj"));
      var parser = new CopyTaskParser(Logger.GetLogger("Test"));

      // The message quotes the source with curly quotes and the destination with straight ones,
      // and both are accepted; the paths resolve against the project's directory, and the
      // destination keeps its forward slash as written.
      var result = parser.TryParseFromCopyTaskMessage("Build", "Copying file from \u201ca.txt\u201d to \"out/a.txt\".", project);
      Assert.Equal(Path.Combine(directory, "a.txt"), result.Source);
      Assert.Equal(Path.Combine(directory, "out/a.txt"), result.Destination);
      Assert.Equal("Build", result.TargetName);
      // Null when the source file doesn't exist, and also when the message isn't a copy message at
      // all.
      Assert.Null(parser.TryParseFromCopyTaskMessage("Build", "Copying file from \"missing.txt\" to \"out/a.txt\".", project));
      Assert.Null(parser.TryParseFromCopyTaskMessage("Build", "Building target \"Build\".", project));
    }

    /// <summary>The traversal needs an evaluated project, so it runs in the worker's edit-properties session.</summary>
    [Fact]
    public void ImportsAreFollowedRelativeToTheImportingFileWhenTheirConditionHolds()
    {
      var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
      Directory.CreateDirectory(Path.Combine(directory, "sub"));
      // Use is true, so p.proj imports sub/a.props but not b.props, whose condition wants false;
      // a.props then imports c.props relative to its own folder, so sub/c.props is found and the
      // expected list is p, a, c.
      File.WriteAllText(Path.Combine(directory, "p.proj"),
        "<Project><PropertyGroup><Use>true</Use></PropertyGroup><Import Project=\"sub/a.props\" /><Import Project=\"b.props\" Condition=\"'$(Use)' == 'false'\" /></Project>");
      File.WriteAllText(Path.Combine(directory, "sub", "a.props"), "<Project><Import Project=\"c.props\" Condition=\"$(Use)\" /></Project>");
      File.WriteAllText(Path.Combine(directory, "sub", "c.props"), "<Project />");
      File.WriteAllText(Path.Combine(directory, "b.props"), "<Project />");

      using (var host = new WorkerHost(""))
      {
        var session = new ProjectModelSession(WorkerHost.DefaultToolset);
        host.Model.Session.Value = session;
        var edit = new RdEditProjectPropertiesSession(Path.Combine(directory, "p.proj"), new List<RdInputProperty>());
        session.EditPropertiesSession.Value = edit;
        // The evaluation result arrives asynchronously, so this polls every 50 ms for up to a
        // minute; if no result arrives, reading Value in the assertion fails the test.
        var deadline = DateTime.Now.AddMinutes(1);
        while (!edit.EvaluatedResult.HasValue && DateTime.Now < deadline) Thread.Sleep(50);
        Assert.Equal(new[] {"p.proj", "a.props", "c.props"}, edit.EvaluatedResult.Value.RelatedBuildFiles);
        host.Shutdown(session);
      }
    }
  }
}
