// Stand-in for the maker's utility library (JetBrains.Util.PlatformUtil): what the current runtime and system are.
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace JetBrains.Util
{
  public static class PlatformUtil
  {
    public static bool IsRunningUnderWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    public enum Platform
    {
      Unknown,
      Windows,
      MacOsX,
      Linux
    }

    /// <summary>The operating system this process runs on.</summary>
    public static Platform RuntimePlatform =>
      IsRunningUnderWindows ? Platform.Windows :
      System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX) ? Platform.MacOsX :
      System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux) ? Platform.Linux :
      Platform.Unknown;

    /// <summary>The version of the Mono runtime this process runs on; null on another runtime.</summary>
    public static Version CurrentMonoVersion
    {
      get
      {
        var displayName = Type.GetType("Mono.Runtime")?.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null) as string;
        var match = displayName == null ? null : Regex.Match(displayName, @"\d+(\.\d+)+");
        return match != null && match.Success ? new Version(match.Value) : null;
      }
    }
  }
}
