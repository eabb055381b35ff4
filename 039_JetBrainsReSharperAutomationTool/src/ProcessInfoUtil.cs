/*
 * Gathers per-process details (command line, recognised .NET runtimes, and on Windows the bitness,
 * window title and owning user) for Windows, macOS and Linux. GetProcessInfo dispatches by
 * platform and turns any exception into a warning and a null result. Linux reads /proc files
 * directly. macOS and Windows take one snapshot of all command lines, from ps or WMI, and keep it
 * in the caller's user-data holder under ProcessToCmdKey, so later lookups with the same holder
 * reuse it. On Windows, the runtime detection route depends on whether the target's bitness
 * matches the current process, and name and file heuristics are tried when no desktop CLR is
 * found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi;
using ComInterop = JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker
{
  public static class ProcessInfoUtil
  {
    public static readonly ILogger Log = Logger.GetLogger(typeof(ProcessInfoUtil));

    /// <summary>
    /// ProcessName is compared case-insensitively, and both the bare and the .exe forms are listed.
    /// </summary>
    private static readonly HashSet<string> DotnetExeNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) {"dotnet", "dotnet.exe"};

    // ReSharper disable once InconsistentNaming
    [DllImport("libproc", SetLastError = true)]
    private static extern unsafe int proc_pidpath(int pid, byte* buffer, uint bufferSize);

    #region Get process info per OS

    /// <summary>
    /// Returns null on platforms other than the three handled, and on any exception, which is
    /// logged with the process id.
    /// </summary>
    [CanBeNull]
    public static RdProcessInfoBase GetProcessInfo(Process process, IUserDataHolder userDataHolder, Func<int, List<string>> alternativeRuntimesEnumerator)
    {
      try
      {
        switch (PlatformUtil.RuntimePlatform)
        {
          case PlatformUtil.Platform.Windows:
            return GetWindowsProcessInfo(process, userDataHolder, alternativeRuntimesEnumerator);
          case PlatformUtil.Platform.MacOsX:
            return GetMacOsProcessInfo(process, userDataHolder);
          case PlatformUtil.Platform.Linux:
            return GetLinuxProcessInfo(process);
          default:
            return null;
        }
      }
      catch (Exception e)
      {
        Log.Warn(e, $"Failed to get information of {process.Id}");
        return null;
      }
    }

    /// <summary>
    /// The name check runs first, so getProcessPath is only called when the process is not named
    /// dotnet.
    /// </summary>
    private static bool IsGenericCoreClrProcess(Process process, Func<Process, string> getProcessPath)
    {
      using (Log.StopwatchCookie("IsGenericCoreClrProcess"))
        // Here we can also handle cases where process name is specifies as a command line argument, e.g. `dotnet MyApp.dll`
        // However, the cost of the use case is high, since we need to read a command line, split the line into multiple arguments with OS-specific rules and 
        // take the second argument.
        // Obviously, it requires much more effort, than we want to spend to enable this tiny feature.
        return DotnetExeNames.Contains(process.ProcessName) || IsSelfContainedCoreClrProcess(getProcessPath(process));
    }

    /// <summary>
    /// Example: "C:\app\MyApp.exe" counts as self-contained if "C:\app\MyApp.deps.json" or
    /// "C:\app\coreclr.dll" exists. An empty parse result or any exception gives false.
    /// </summary>
    private static bool IsSelfContainedCoreClrProcess([NotNull] string processFileName)
    {
      try
      {
        var path = FileSystemPath.TryParse(processFileName);
        if (path.IsEmpty)
          return false;
        var depsFilePath = path.ChangeExtension("deps.json");
        // There're situation where we have `dotnet.exe` as MainModule. In this scenario there're no deps.json file nearby
        var coreClrFile = path.Parent / "coreclr.dll";
        return depsFilePath.ExistsFile || coreClrFile.ExistsFile;
      }
      catch (Exception e)
      {
        Log.Trace(e, "Failed to check if with path " + processFileName + " is self contained .net core");
        return false;
      }
    }

    public static RdProcessInfoBase GetLinuxProcessInfo(Process process)
    {
      var commandLine = GetProcessCommandLine_Linux(process);
      var runtimeInformation = new List<ProcessRuntimeInformation>();
      if (IsGenericCoreClrProcess(process, GetProcessPath_Linux))
        runtimeInformation.Add(new GenericCoreClrRuntime());

      return new GenericProcessInfo(commandLine, runtimeInformation, process.Id, process.ProcessName);
    }

    /// <summary>
    /// Takes the path of the first mapping in /proc/&lt;pid&gt;/maps as the executable path. An
    /// empty file gives an empty string, as do IO and access errors, which are logged. Other
    /// exceptions reach GetProcessInfo's catch.
    /// </summary>
    private static string GetProcessPath_Linux(Process process)
    {
      try
      {
        var contents = File.ReadAllLines($"/proc/{process.Id}/maps");
        if (contents.IsEmpty())
          return string.Empty;
        // The line is split into its six columns, so a mapped path that itself contains a space
        // stays whole.
        var firstRow = contents[0].Split(new[] {' '}, 6, StringSplitOptions.RemoveEmptyEntries);
        if (firstRow.IsEmpty())
          return string.Empty;

        // the last column of a maps line is the path of the mapped file
        return firstRow.Last();
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        Log.Warn(e, $"Failed to get memory maps of process {process}");
        return string.Empty;
      }
    }

    private static string GetProcessCommandLine_Linux(Process process)
    {
      try
      {
        // The arguments in cmdline are NUL-separated, so "dotnet\0MyApp.dll\0" becomes "dotnet
        // MyApp.dll " with a trailing space.
        return File.ReadAllText($"/proc/{process.Id}/cmdline").Replace('\0', ' ');
      }
      catch (IOException e)
      {
        Log.Warn(e, $"Failed to get command line of process {process}");
        return string.Empty;
      }
    }

    public static RdProcessInfoBase GetMacOsProcessInfo(Process process, IUserDataHolder userDataHolder)
    {
      // A pid absent from the snapshot leaves commandLine null, and it is reported as an empty
      // string below.
      var processIdToCmdDic = userDataHolder.GetOrCreateDataNoLock(ProcessToCmdKey, GetCmdLineForAllProcesses_MacOs);
      processIdToCmdDic.TryGetValue(process.Id, out var commandLine);

      var runtimeInformation = new List<ProcessRuntimeInformation>();
      if (IsGenericCoreClrProcess(process, GetProcessPath_MacOs))
        runtimeInformation.Add(new GenericCoreClrRuntime());

      return new GenericProcessInfo(commandLine ?? string.Empty, runtimeInformation, process.Id, process.ProcessName);
    }

    private static unsafe string GetProcessPath_MacOs(Process process)
    {
      var pid = process.Id;
      // Rejects a negative pid before it reaches the native call.
      if (pid < 0)
        throw new ArgumentOutOfRangeException(nameof(pid));
      const uint BUFFER_SIZE = 4096;
      var buffer = stackalloc byte[(int) BUFFER_SIZE];
      // proc_pidpath returns the number of bytes written. A value of zero or less is treated as
      // failure, and the Win32Exception built from the last error is logged.
      var count = proc_pidpath(pid, buffer, BUFFER_SIZE);
      if (count > 0)
        return Encoding.UTF8.GetString(buffer, count);
      Log.Warn(new Win32Exception(), ExceptionOrigin.System, $"Failed to get process path from process {process}");
      return string.Empty;
    }

    private static Dictionary<int, string> GetCmdLineForAllProcesses_MacOs()
    {
      using (Log.StopwatchCookie("GetCmdLineForAllProcesses_MacOs"))
      {
        try
        {
          var outputBuilder = new StringBuilder();
          // Runs `sh -c "ps ax -o pid,args"` with a one-second timeout, appending each stdout
          // chunk to outputBuilder.
          var startInfo = new InvokeChildProcess.StartInfo(FileSystemPath.Parse("sh"))
          {
            Arguments = new CommandLineBuilderJet()
              .AppendParameterWithQuoting("-c")
              .AppendParameterWithQuoting("ps ax -o pid,args"),
            Timeout = TimeSpan.FromSeconds(1),
            Pipe = InvokeChildProcess.PipeStreams.Custom((chunk, stdout, logger) => outputBuilder.Append(chunk))
          };
          // Blocks until the child process finishes, so the output is complete before it is
          // parsed.
          InvokeChildProcess.InvokeCore(Lifetime.Eternal, startInfo, InvokeChildProcess.SyncAsync.Sync, null).Wait();
          var output = outputBuilder.ToString();
          var lines = output.SplitByNewLine();

          var processIdToCmdDic = new Dictionary<int, string>();
          // Starts at index 1 to skip the ps header row.
          for (var i = 1; i < lines.Length; i++)
          {
            var line = lines[i].Trim();
            // Example: "  123 /usr/bin/dotnet app.dll" is trimmed and split once, giving pid 123
            // and "/usr/bin/dotnet app.dll". Lines not starting with an integer are skipped, and a
            // repeated pid overwrites the earlier entry.
            var splitted = line.Split(new[] {' '}, 2);
            if (!splitted.IsEmpty() && int.TryParse(splitted[0], out var pid))
            {
              // Everything after the pid is kept as the command line; a line with just a pid maps
              // to an empty string.
              var cmd = splitted.Length >= 2 ? splitted[1].TrimStart() : "";
              processIdToCmdDic[pid] = cmd;
            }
          }

          return processIdToCmdDic;
        }
        catch (Exception e)
        {
          // On failure an empty dictionary is returned, so every process gets an empty command
          // line.
          Log.Warn(e, ExceptionOrigin.System, "Failed to get command line of processes");
          return new Dictionary<int, string>();
        }
      }
    }

    #endregion

    #region Windows process info

    /// <summary>
    /// The key is shared by the Windows and macOS paths, and the cached value maps pid to command
    /// line.
    /// </summary>
    private static readonly Key<Dictionary<int, string>> ProcessToCmdKey = new Key<Dictionary<int, string>>("ProcessToCmdKey");

    public static RdProcessInfoBase GetWindowsProcessInfo(Process process, IUserDataHolder userDataHolder, Func<int, List<string>> alternativeRuntimesEnumerator)
    {
      // Getting command lines for all processes in one call to get max performance.
      // ~200ms for all processes vs. ~10-100ms per process
      var processIdToCmdDic = userDataHolder.GetOrCreateDataNoLock(ProcessToCmdKey, GetCmdLineForAllProcesses_Windows);

      processIdToCmdDic.TryGetValue(process.Id, out var commandLine);
      return DoGetWindowsProcessInfo(process, commandLine, userDataHolder, alternativeRuntimesEnumerator);
    }

    private static unsafe RdProcessInfoBase DoGetWindowsProcessInfo(Process process, string commandLine, IUserDataHolder userDataHolder, Func<int, List<string>> alternativeRuntimesEnumerator)
    {
      // Stays Unknown when the process handle cannot be opened or the bitness query throws.
      var platformKind = PlatformKind.Unknown;
      var processId = process.Id;
      void* processHandle = null;
      try
      {
        processHandle = Kernel32Dll.OpenProcess(1049680U, 0, (uint) processId);
        var runtimeInformation = new List<ProcessRuntimeInformation>();
        // A handle that could not be opened leads to InaccessibleProcessInfo, which carries only
        // the id and name.
        if ((IntPtr) processHandle != IntPtr.Zero)
        {
          try
          {
            // Note: this check is required to avoid CorDebug.EnumerateLoadedRuntimes call on a 32bit process from a 64bit process
            //  for WOW64 processes it always fails with E_FAIL (0x80004005) exception
            platformKind = ProcessUtil.Is64BitProcess(processHandle) ? PlatformKind.X64 : PlatformKind.X86;
          }
          catch (Exception ex)
          {
            Log.Trace($"Can't detect platform of process {processId}");
          }

          // CorDebug enumeration runs only when the target's bitness matches this process. A
          // mismatch goes to alternativeRuntimesEnumerator, and Unknown skips enumeration
          // entirely.
          if ((platformKind == PlatformKind.X64 && Environment.Is64BitProcess || platformKind == PlatformKind.X86 && !Environment.Is64BitProcess))
            try
            {
              var loadedRuntimeVersions = ComInterop.CorDebugFactory.GetProcessLoadedRuntimeVersions(processHandle, (uint) process.Id);
              runtimeInformation.AddRange(loadedRuntimeVersions.Select(version =>  new DesktopClrRuntime(version)));
            }
            catch (Exception ex)
            {
              Log.Trace($"Can't detect runtimes of process {processId}");
            }
          else
          {
            if (platformKind != PlatformKind.Unknown)
              try
              {
                var versions = alternativeRuntimesEnumerator(processId);
                runtimeInformation.AddRange(versions.Select(version => new DesktopClrRuntime(version)));
              }
              catch (Exception ex)
              {
                Log.Warn(ex, ExceptionOrigin.System, $"Can't detect runtimes of process {processId} via alternative enumerator");
              }
            else
              Log.Verbose("Ignoring CLRs enumeration for process with unknown platform kind");
          }

          // The heuristics run only when no desktop CLR was found. The CoreCLR check is tried
          // before UWP, so a process matching both is reported as generic CoreCLR.
          if (runtimeInformation.Count == 0)
          {
            // Best effort to detect self contained .net core process
            if (IsGenericCoreClrProcess(process, p => p.MainModule?.FileName))
              runtimeInformation.Add(new GenericCoreClrRuntime());
            // Special case for UWP apps.
            else if (IsUWPApp(process, commandLine))
              runtimeInformation.Add(new UwpCoreClrRuntime());
          }

          return new WindowsProcessInfo(process.MainWindowTitle, GetProcessUser(processHandle), platformKind, commandLine, runtimeInformation, processId, process.ProcessName);
        }

        return new InaccessibleProcessInfo(processId, process.ProcessName);
      }
      finally
      {
        // Closes the handle whether the method returns a result or throws.
        if ((IntPtr) processHandle != IntPtr.Zero)
          Kernel32Dll.CloseHandle(processHandle);
      }
    }

    private static bool IsUWPApp(Process process, string commandLine)
    {
      // UWP detection rests only on "-ServerName:" in the command line, and a null command line
      // gives false.
      return commandLine != null && commandLine.Contains("-ServerName:");
    }

    /// <summary>
    /// Opens the process token and reads the account name through WindowsIdentity. Any failure
    /// yields an empty string, and the token handle is closed in finally.
    /// </summary>
    private static unsafe string GetProcessUser(void* hProcess)
    {
      void* hToken = null;
      try
      {
        Advapi32Dll.OpenProcessToken(hProcess, 0x0008u, &hToken);
        var identity = new WindowsIdentity((IntPtr)hToken);
        return identity.Name;
      }
      catch (Exception e)
      {
        Log.Trace(e, "Failed to get the user of process");
        return "";
      }
      finally
      {
        if ((IntPtr) hToken != IntPtr.Zero)
          Kernel32Dll.CloseHandle(hToken);

      }
    }

    /// <summary>
    /// Issues one WMI query for all processes instead of one per process. ProcessId is unboxed as
    /// uint before conversion to int. A row that fails is logged and skipped, and the rest are
    /// still collected.
    /// </summary>
    public static Dictionary<int, string> GetCmdLineForAllProcesses_Windows()
    {
      var dict = new Dictionary<int, string>();
      using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine FROM Win32_Process"))
      using (var results = searcher.Get())
      {
        // The results are materialised into a list before iteration, while the searcher and
        // collection are still open.
        var managementBaseObjects = results.Cast<ManagementBaseObject>().ToList();
        foreach (var result in managementBaseObjects)
        {
          try
          {
            var processId = (int) (uint) result["ProcessId"];
            var commandLine = (string) result["CommandLine"];
            dict[processId] = commandLine;
          }
          catch (Exception e)
          {
            Log.Warn(e, "Failed to get command lines via WMI");
          }
        }
      }

      return dict;
    }

    #endregion
  }
}
