using System;
using System.Diagnostics;
using System.Text;
using JetBrains.MSBuild.Logger.Channels;
using JetBrains.MSBuild.Logger.Infra.Imitations;

namespace MSBuildLogger
{
  /// <summary>
  /// Does the IDE's part: makes a reader channel, builds the project given on the command line with
  /// `dotnet msbuild` and the logger attached to that channel, and prints each event that arrives.
  /// </summary>
  internal static class Program
  {
    private static int Main(string[] args)
    {
      var definition = Lifetimes.Define(EternalLifetime.Instance, "Example");
      var reader = NamedPipeMessageChannel.Factory.CreateReader(
        definition.Lifetime,
        (buffer, offset, cb) => Console.WriteLine(Encoding.UTF8.GetString(buffer, (int) offset, (int) cb)),
        Logger.GetLogger<ChannelReader>());
      // The logger's type is named as text: it needs MSBuild's assemblies, which only the MSBuild process has.
      var logger = "JetBrains.MSBuild.Logger.PipeLogger," + typeof(ChannelReader).Assembly.Location + ";" + reader.ChannelName;
      var msbuild = Process.Start(new ProcessStartInfo("dotnet", $"msbuild \"{args[0]}\" -noLogo -noConsoleLogger -nodeReuse:false \"-logger:{logger}\"") {UseShellExecute = false});
      msbuild.WaitForExit();
      // MSBuild's end of the pipe is closed now: the reader ends once it has read the rest, or never
      // if MSBuild stopped before it loaded the logger.
      reader.WaitAsync().Wait(TimeSpan.FromSeconds(10));
      definition.Terminate();
      return msbuild.ExitCode;
    }
  }
}
