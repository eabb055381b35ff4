// Stand-in for the maker's utility library (JetBrains.Util.ProcessWatchdog): ends this process when the process
// whose id an environment variable names has exited.
using System;
using System.Diagnostics;
using System.Threading;

namespace JetBrains.Util
{
  public static class ProcessWatchdog
  {
    /// <summary>Exits this process (code 0) when the process whose id the variable holds has exited.</summary>
    public static void StartWatchdogForPidEnvironmentVariable(string pidEnvironmentVariable) =>
      KillSelfIfOtherProcessExits(pidEnvironmentVariable, 0, Logger.GetLogger(typeof(ProcessWatchdog)), 1000);

    /// <summary>Does nothing where the variable is not set or names no running process.</summary>
    public static void KillSelfIfOtherProcessExits(string pidEnvironmentVariable, int exitCode, ILogger logger, int timeoutMs)
    {
      var value = Environment.GetEnvironmentVariable(pidEnvironmentVariable);
      if (!int.TryParse(value, out var pid)) return;
      Process other;
      try
      {
        other = Process.GetProcessById(pid);
      }
      catch (ArgumentException)
      {
        logger.Warn("Process {0} of {1} is not running", pid, pidEnvironmentVariable);
        return;
      }
      new Thread(() =>
      {
        while (!other.WaitForExit(timeoutMs))
        {
        }
        logger.Warn("Process {0} has exited; exiting with {1}", pid, exitCode);
        Environment.Exit(exitCode);
      }) {IsBackground = true, Name = "ProcessWatchdog"}.Start();
    }
  }
}
