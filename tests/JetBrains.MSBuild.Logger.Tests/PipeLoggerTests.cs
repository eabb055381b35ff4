/*
 * Runs a real dotnet msbuild on a temporary one-target project, with the pipe logger loaded from
 * the channel assembly and pointed at a reader's pipe. It then checks the received events, each of
 * them the event type name, a tab, and the message. The project file and the reader lifetime are
 * cleaned up even when the build fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using JetBrains.MSBuild.Logger.Channels;
using JetBrains.MSBuild.Logger.Infra.Imitations;
using Xunit;

namespace JetBrains.MSBuild.Logger.Tests
{
  public class PipeLoggerTests
  {
    [Fact]
    public async Task BuildEventsArriveAtTheReader()
    {
      var project = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".proj");
      File.WriteAllText(project, "<Project><Target Name=\"Build\"><Message Text=\"Hello from the test.\" Importance=\"high\" /></Target></Project>");
      var events = new List<string>();
      var logger = new TestLogger();
      var definition = Lifetimes.Define(EternalLifetime.Instance, "Test");
      try
      {
        var reader = NamedPipeMessageChannel.Factory.CreateReader(definition.Lifetime, (buffer, offset, cb) => events.Add(Encoding.UTF8.GetString(buffer, (int) offset, (int) cb)), logger);
        // The logger switch gives the class, then its assembly path, then after the semicolon the
        // parameter: the name of the pipe the logger writes to.
        var loggerSwitch = "JetBrains.MSBuild.Logger.PipeLogger," + typeof(ChannelReader).Assembly.Location + ";" + reader.ChannelName;
        // -noConsoleLogger leaves the pipe logger as the only logger, and -nodeReuse:false keeps
        // build nodes from outliving this build.
        var msbuild = Process.Start(new ProcessStartInfo("dotnet", $"msbuild \"{project}\" -noLogo -noConsoleLogger -nodeReuse:false \"-logger:{loggerSwitch}\"") {UseShellExecute = false});
        msbuild.WaitForExit();
        Assert.Equal(0, msbuild.ExitCode);
        // Waits until the logger has closed its end of the pipe, so every event has arrived before
        // the assertions run.
        await reader.WaitAsync();
      }
      finally
      {
        definition.Terminate();
        File.Delete(project);
      }
      Assert.Empty(logger.Errors);
      Assert.Contains(events, e => e.StartsWith("BuildStartedEventArgs\t"));
      Assert.Contains("BuildMessageEventArgs\tHello from the test.", events);
      // BuildFinishedEventArgs must be the last event the reader received.
      Assert.StartsWith("BuildFinishedEventArgs\t", events[events.Count - 1]);
    }
  }
}
