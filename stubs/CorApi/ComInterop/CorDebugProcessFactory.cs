// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.CorDebugProcessFactory):
// starts a program under ICorDebug::CreateProcess with its arguments, folder and environment block.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  /// <summary>Where the debuggee's standard output and error go when they are redirected.</summary>
  public class CorDebugOutputRedirection
  {
    public CorDebugOutputRedirection(Action<string> standardOutput, Action<string> standardError)
    {
      StandardOutput = standardOutput;
      StandardError = standardError;
    }

    public Action<string> StandardOutput { get; }
    public Action<string> StandardError { get; }
  }

  public static class CorDebugProcessFactory
  {
    private const uint CreateNewConsole = 0x10;
    private const uint CreateUnicodeEnvironment = 0x400;

    /// <summary>Throws a COMException when the runtime refuses to start the program.</summary>
    public static ICorDebugProcess CorDebugCreateProcess(Lifetime lifetime, ILogger logger, ICorDebug corDebug,
      FileSystemPath executable, CommandLineBuilderJet arguments, FileSystemPath workingDirectory,
      CorDebugOutputRedirection outputRedirection, IDictionary<string, string> environment)
    {
      var commandLine = executable.FullPath.QuoteIfNeeded() + " " + arguments;
      var flags = CreateUnicodeEnvironment | (outputRedirection == null ? CreateNewConsole : 0);
      logger.Info("Starting {0} under the debugger", commandLine);
      Native.Check(corDebug.CreateProcess(executable.FullPath, commandLine, outputRedirection != null, flags,
        BuildEnvironmentBlock(environment), workingDirectory.FullPath, out var process), "ICorDebug.CreateProcess");
      return process;
    }

    /// <summary>"NAME=value\0" for each variable, sorted by name, then a closing "\0".</summary>
    private static string BuildEnvironmentBlock(IDictionary<string, string> environment)
    {
      var block = new StringBuilder();
      foreach (var pair in environment.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
        block.Append(pair.Key).Append('=').Append(pair.Value).Append('\0');
      return block.Append('\0').ToString();
    }
  }
}
