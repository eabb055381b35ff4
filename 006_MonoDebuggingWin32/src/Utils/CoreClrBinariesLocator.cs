/*
 * Finds the directory that holds the CoreCLR runtime library loaded into a given process, using a
 * different method on each OS. On Windows it scans the process's loaded modules for coreclr.dll.
 * On Linux it runs cat on /proc/<pid>/maps and matches lines ending in libcoreclr.so. On macOS it
 * runs vmmap and reads the region-detail column. Each method returns the library's parent
 * directory, or null when the library is not found, the helper program writes to stderr, or the
 * file does not exist locally.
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
          // Other platforms throw rather than return null.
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

      // Standard output is read to the end before waiting for exit, so a full output pipe cannot
      // block the child process.
      var paths = process.StandardOutput.ReadToEnd().Split('\n')
        .SelectNotNull(line =>
        {
          var match = myLinuxMapsLineWithLibCoreClrRegex.Match(line);
          if (!match.Success) return null;
          return match.Groups["path"].Value;
        })
        .ToList();
      // Waits at most 1000 ms, and the result of the wait is not checked.
      process.WaitForExit(1000);

      var errors = process.StandardError.ReadToEnd();

      // Any stderr text counts as failure: it is logged and null is returned even if a path was
      // matched.
      if (!errors.IsNullOrEmpty())
      {
        logger.Error(errors);
        return null;
      }

      if (paths.IsNullOrEmpty())
        return null;

      // A library mapped in several segments shows up on several lines with the same path, so the
      // first match is enough.
      var coreClrFilePath = FileSystemPath.TryParse(paths.First());

      // The path must name an existing file on this machine.
      if (!coreClrFilePath.ExistsFile)
        return null;

      return coreClrFilePath.Parent;
    }

    private FileSystemPath GetCoreClrDirectoryWindows(int processId, ILogger logger)
    {
      var process = Process.GetProcessById(processId);
      FileSystemPath path = null;
      foreach (var module in process.Modules)
      {
        if (!(module is ProcessModule processModule)) continue;

        // Module names are compared case-insensitively.
        if (processModule.ModuleName.Equals(myCoreClrModuleName, StringComparison.OrdinalIgnoreCase))
        {
          var fileSystemPath = FileSystemPath.TryParse(processModule.FileName);
          if (!fileSystemPath.IsNullOrEmpty())
          {
            path = fileSystemPath.Parent;
          }

          // The loop stops only when the directory exists. Otherwise it keeps scanning, a later
          // match replaces path, and the last candidate is returned even if that directory is
          // missing.
          if (!path.IsNullOrEmpty() && path.ExistsDirectory)
          {
            break;
          }
        }
      }

      return path;
    }

    private FileSystemPath GetCoreClrDirectoryMac(int processId, ILogger logger)
    {
      var processStartInfo = new ProcessStartInfo
      {
        FileName = "vmmap",
        Arguments = "-interleaved " + processId + " -wide",
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };

      var process = Process.Start(processStartInfo);
      if (process == null) return null;

      var lines = process.StandardOutput.ReadToEnd().Split('\n');
      if (lines.IsNullOrEmpty())
        return null;

      process.WaitForExit(1000);

      var errors = process.StandardError.ReadToEnd();

      if (!errors.IsNullOrEmpty())
      {
        logger.Error(errors);
        return null;
      }

      // The header row, which starts with REGION TYPE and contains REGION DETAIL, defines the
      // column layout of the rows.
      var header = lines.FirstOrDefault(line =>
        line.StartsWith(myRegionTypeLabelName) && line.Contains(myRegionDetailsLabelName));
      if (header == null)
        return null;

      // The detail column starts at this index. For example, with the label at index 60, each
      // row's text from index 60 onward is taken as its detail, and rows of 60 characters or fewer
      // are skipped.
      var regionDetailsOffset = header.IndexOf(myRegionDetailsLabelName, StringComparison.OrdinalIgnoreCase);
      if (regionDetailsOffset < 0)
        return null;

      // Uses the first row whose detail text contains libcoreclr.dylib.
      var libCoreClrMacPath = lines
        .Where(line => line.Length > regionDetailsOffset)
        .Select(line => line.Substring(regionDetailsOffset))
        .FirstOrDefault(line => line.Contains(myLibCoreClrMacName));

      if (libCoreClrMacPath.IsNullOrEmpty())
        return null;

      var libCoreClrMacPathFileSystemPath = FileSystemPath.TryParse(libCoreClrMacPath);

      if (libCoreClrMacPathFileSystemPath.ExistsFile)
      {
        return libCoreClrMacPathFileSystemPath.Parent;
      }

      return null;
    }

    private readonly ILogger myLogger;
    private readonly string myCoreClrModuleName = "coreclr.dll";
    private readonly string myLibCoreClrMacName = "libcoreclr.dylib";
    private readonly string myRegionDetailsLabelName = "REGION DETAIL";
    private readonly string myRegionTypeLabelName = "REGION TYPE";

    /// <summary>
    /// Matches a maps line made of an address range, four permission characters, an offset, a
    /// device pair, an inode number and an absolute path ending exactly in libcoreclr.so.
    /// </summary>
    private readonly Regex myLinuxMapsLineWithLibCoreClrRegex = new Regex(
      @"(?<address>[\d\w]+-[\d\w]+)\s+(?<permissions>[r-][w-][x-][p-])\s+(?<offset>[\d\w]+)\s+(?<device>[\d\w]+:[\d\w]+)\s+(?<file_number>\d+)\s+(?<path>/.+libcoreclr\.so)$");
  }
}
