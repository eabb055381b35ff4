// Stand-in for the maker's utility library (JetBrains.Util.InvokeChildProcess): runs a child process to its end,
// handing its output, as it comes, to the caller's pipe.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  public static class InvokeChildProcess
  {
    public enum SyncAsync
    {
      Sync,
      Async
    }

    public sealed class StartInfo
    {
      public StartInfo(FileSystemPath executable)
      {
        Executable = executable;
      }

      /// <summary>A bare name ("sh") is looked up on the PATH.</summary>
      public FileSystemPath Executable { get; }
      public CommandLineBuilderJet Arguments { get; set; }
      /// <summary>The child is killed, and the call fails, when it runs longer.</summary>
      public TimeSpan Timeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;
      public PipeStreams Pipe { get; set; }
    }

    public sealed class PipeStreams
    {
      private readonly Action<string, bool, ILogger> myOnChunk;

      private PipeStreams(Action<string, bool, ILogger> onChunk)
      {
        myOnChunk = onChunk;
      }

      /// <summary>Each chunk of text that the child writes, with whether it came from its standard output (else
      /// its standard error).</summary>
      public static PipeStreams Custom(Action<string, bool, ILogger> onChunk) => new PipeStreams(onChunk);

      internal void OnChunk(string chunk, bool stdout, ILogger logger) => myOnChunk(chunk, stdout, logger);
    }

    /// <summary>Runs the child; the task gives its exit code. Sync runs it on the calling thread and returns a
    /// completed task. The child is killed when the lifetime ends.</summary>
    public static Task<int> InvokeCore(Lifetime lifetime, StartInfo startInfo, SyncAsync syncAsync, ILogger logger)
    {
      logger = logger ?? Logger.GetLogger(typeof(InvokeChildProcess));
      if (syncAsync == SyncAsync.Async)
        return Task.Run(() => Run(lifetime, startInfo, logger));
      try
      {
        return Task.FromResult(Run(lifetime, startInfo, logger));
      }
      catch (Exception e)
      {
        return Task.FromException<int>(e);
      }
    }

    private static int Run(Lifetime lifetime, StartInfo startInfo, ILogger logger)
    {
      var processStartInfo = new ProcessStartInfo(startInfo.Executable.FullPath, startInfo.Arguments?.ToString() ?? "")
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      using (var process = Process.Start(processStartInfo))
      {
        void Kill()
        {
          try
          {
            if (!process.HasExited) process.Kill();
          }
          catch (InvalidOperationException)
          {
          }
        }

        lifetime.OnTermination(Kill);
        var stdout = Pump(process.StandardOutput, true, startInfo.Pipe, logger);
        var stderr = Pump(process.StandardError, false, startInfo.Pipe, logger);
        if (!process.WaitForExit((int) Math.Min(int.MaxValue, startInfo.Timeout.TotalMilliseconds)))
        {
          Kill();
          throw new TimeoutException($"{startInfo.Executable} did not exit within {startInfo.Timeout}");
        }
        Task.WaitAll(stdout, stderr);
        return process.ExitCode;
      }
    }

    private static Task Pump(StreamReader reader, bool stdout, PipeStreams pipe, ILogger logger) => Task.Run(() =>
    {
      var buffer = new char[4096];
      int count;
      while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
        pipe?.OnChunk(new string(buffer, 0, count), stdout, logger);
    });
  }
}
