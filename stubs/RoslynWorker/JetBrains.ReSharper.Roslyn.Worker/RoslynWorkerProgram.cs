// Plain stand-in for the IDE back end's Roslyn worker (JetBrains.ReSharper.Roslyn.Worker.RoslynWorkerProgram): the
// worker itself is not rebuilt; this entry point takes what the task hands over, says so and ends.
using System;
using System.Reflection;

namespace JetBrains.ReSharper.Roslyn.Worker
{
  public static class RoslynWorkerProgram
  {
    /// <summary>How the worker loads an assembly by path into the task's load context.</summary>
    public static Func<string, Assembly> LoadFromHandler;

    /// <summary>Returns 0 when the port is a number and the load handler was given, else 1.</summary>
    public static int Main(string loggerPath, string msBuildPath, string port, string parentPid, bool standalone)
    {
      Console.WriteLine($"Roslyn worker stand-in: port {port}, parent {parentPid}, MSBuild {msBuildPath}, log {loggerPath}");
      return LoadFromHandler != null && int.TryParse(port, out _) ? 0 : 1;
    }
  }
}
