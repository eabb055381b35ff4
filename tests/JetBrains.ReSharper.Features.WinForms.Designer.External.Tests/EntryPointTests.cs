/*
 * Starts the built program as a separate process, through mono when the Mono runtime type is
 * present, and checks that zero or three arguments end it with exit code 1 and a message.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Tests
{
  public class EntryPointTests
  {
    [Theory]
    [InlineData("")]
    [InlineData("1 2 3")]
    public void AWrongArgumentCountExitsWithOne(string arguments)
    {
      var program = typeof(EntryPoint).Assembly.Location;
      var info = Type.GetType("Mono.Runtime") != null
        ? new ProcessStartInfo("mono", "\"" + program + "\" " + arguments)
        : new ProcessStartInfo(program, arguments);
      info.UseShellExecute = false;
      info.RedirectStandardOutput = true;
      using (var process = Process.Start(info))
      {
        // Output is read to the end before waiting, so a full pipe cannot block the child process.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(1, process.ExitCode);
        Assert.Contains("wrong args count", output);
      }
    }
  }
}
