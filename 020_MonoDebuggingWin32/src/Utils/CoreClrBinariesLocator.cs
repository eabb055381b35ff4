/*
 * Finds the directory of the CoreCLR runtime library loaded by a given process, choosing the
 * method by the platform the debugger runs on. On Windows it scans the process's loaded modules
 * for coreclr.dll. On Linux it runs cat on /proc/<pid>/maps and takes the mapped libcoreclr.so
 * path, and on macOS it runs vmmap and reads the libcoreclr.dylib path from the region-detail
 * column. Each method returns the library's parent directory, or null when the library is not
 * found, the tool cannot start or it writes to stderr. Other platforms throw ArgumentException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Win32.Utils
{
  [DebuggerGlobalComponent]
  public class CoreClrBinariesLocator : ICoreClrBinariesLocator
  {
    private readonly ILogger myLogger;

    private readonly string myCoreClrModuleName = "coreclr.dll";
    private readonly string myLibCoreClrMacName = "libcoreclr.dylib";

    private readonly string myRegionDetailsLabelName = "REGION DETAIL";

    private readonly string myRegionTypeLabelName = "REGION TYPE";

    /// <summary>
    /// Matches one maps line: an address range, four permission flags, an offset, a device as
    /// major:minor, an inode number and an absolute path that ends in libcoreclr.so at the end of
    /// the line.
    /// </summary>
    private readonly Regex myLinuxMapsLineWithLibCoreClrRegex = new Regex(@"(?<address>[\d\w]+-[\d\w]+)\s+(?<permissions>[r-][w-][x-][p-])\s+(?<offset>[\d\w]+)\s+(?<device>[\d\w]+:[\d\w]+)\s+(?<file_number>\d+)\s+(?<path>/.+libcoreclr\.so)$");

    public CoreClrBinariesLocator(ILogger logger)
    {
      myLogger = logger;
    }

    public FileSystemPath GetCoreClrBinariesDirectoryForProcess(int processId)
    {
      switch (PlatformUtil.RuntimePlatform)
      {
        case PlatformUtil.Platform.Windows:
          return GetCoreClrDirectoryWindows(processId, myLogger);
        case PlatformUtil.Platform.MacOsX:
          return GetCoreClrDirectoryMac(processId, myLogger);
        case PlatformUtil.Platform.Linux:
          return GetCoreClrDirectoryLinux(processId, myLogger);
        default:
          throw new ArgumentException("Unsupported operating system");
      }
    }

    private FileSystemPath GetCoreClrDirectoryLinux(int processId, ILogger logger)
    {
      var processStartInfo = new ProcessStartInfo
      {
        FileName = "cat",
        Arguments = $"/proc/{processId}/maps",
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };

      var process = Process.Start(processStartInfo);
      if (process == null) return null;

      // Standard output is read to the end before waiting, so the child cannot block on a full
      // pipe; ToList runs the regex pass right here.
      var paths = process.StandardOutput.ReadToEnd().Split('\n').SelectNotNull(line =>
      {
        var match = myLinuxMapsLineWithLibCoreClrRegex.Match(line);

        if (!match.Success)
          return null;

        return match.Groups["path"].Value;
      }).ToList();
      process.WaitForExit(1000);
      var err = process.StandardError.ReadToEnd();
      // Any stderr text is logged and treated as failure, even when matches were found.
      if (!err.IsNullOrEmpty())
      {
        logger.Error(err);
        return null;
      }

      if (paths.IsNullOrEmpty())
        return null;

      // Only the first matching mapping is used, and it must still exist as a file.
      var path = FileSystemPath.TryParse(paths.First(), FileSystemPathInternStrategy.Default);
      if (!path.ExistsFile) return null;
      return path.Parent;
    }

    private FileSystemPath GetCoreClrDirectoryWindows(int processId, ILogger logger)
    {
      var process = System.Diagnostics.Process.GetProcessById(processId);
      FileSystemPath retFile = null;
      foreach (var module in process.Modules)
      {
        // Module names are compared without regard to case.
        if (module is ProcessModule processModule && processModule.ModuleName.Equals(myCoreClrModuleName, StringComparison.OrdinalIgnoreCase))
        {
          var path = FileSystemPath.TryParse(processModule.FileName, FileSystemPathInternStrategy.Default);
          if (!path.IsNullOrEmpty())
          {
            retFile = path.Parent;
          }

          // Stops at the first match whose directory exists; otherwise the loop goes on, and the
          // parent of the last match is returned even if that directory does not exist.
          if (!retFile.IsNullOrEmpty() && retFile.ExistsDirectory)
            break;

        }
      }

      return retFile;
    }

    private FileSystemPath GetCoreClrDirectoryMac(int processId, ILogger logger)
    {
      var processStartInfo = new ProcessStartInfo
      {
        FileName = "vmmap",
        Arguments = $"-interleaved {processId} -wide",
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };

      var process = Process.Start(processStartInfo);
      if (process == null) return null;
      // Output is read in full before WaitForExit for the same pipe reason as on Linux.
      var text = process.StandardOutput.ReadToEnd();
      var lines = text.Split('\n');
      if (lines.IsNullOrEmpty())
        return null;

      process.WaitForExit(1000);
      var err = process.StandardError.ReadToEnd();
      if (!err.IsNullOrEmpty())
      {
        logger.Error(err);
        return null;
      }

      // The header row starts with REGION TYPE and also names REGION DETAIL; the character offset
      // of the latter is the column where each row's path begins.
      var labelsLine = lines.FirstOrDefault(line => line.StartsWith(myRegionTypeLabelName) && line.Contains(myRegionDetailsLabelName));
      if (labelsLine == null)
        return null;

      var regionDetailsOffset = labelsLine.IndexOf(myRegionDetailsLabelName, StringComparison.OrdinalIgnoreCase);
      if (regionDetailsOffset < 0)
        return null;

      // For example, with REGION DETAIL at column 70, each row longer than 70 characters is cut to
      // its text from column 70 on, and the first such tail naming libcoreclr.dylib is taken.
      var correctLines = lines.Where(line => line.Length > regionDetailsOffset)
        .Select(line => line.Substring(regionDetailsOffset));

      var regionDetailsLine = correctLines.FirstOrDefault(line => line.Contains(myLibCoreClrMacName));
      if (regionDetailsLine.IsNullOrEmpty())
        return null;

      // The whole tail is parsed as the path, so the file check succeeds only when the column
      // holds exactly the library path.
      var fsPath = FileSystemPath.TryParse(regionDetailsLine, FileSystemPathInternStrategy.Default);
      if (fsPath.ExistsFile)
        return fsPath.Parent;

      return null;
    }
  }
}
