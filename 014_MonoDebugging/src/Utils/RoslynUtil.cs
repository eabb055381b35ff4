/*
 * Checks whether the installed framework is recent enough and, if so, parses, compiles and emits a
 * small C# program once. The framework check is a lazy value, computed once and shared by every
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Win32;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Utils
{
  public static class RoslynUtil
  {
    private const int NET46KEY = 393295;

    public static readonly Lazy<bool> IsCorrectVersionFrameworkForLambda
      = new Lazy<bool>(() =>
      {
        // Platforms other than Windows skip the registry check and are treated as compatible.
        if (!PlatformUtil.IsRunningUnderWindows)
          return true;
        try
        {
          // Reads Release from the 32-bit view of the local machine registry. A missing key or
          // value gives false, and a value at or above NET46KEY gives true. A non-integer value
          // throws on the cast and lands in the catch, which also gives false.
          using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
#pragma warning disable CC0031
            return registryKey != null && registryKey.GetValue("Release") != null && CheckFor46PlusVersion((int) registryKey.GetValue("Release"));
#pragma warning restore
        }
        catch (Exception e)
        {
          Logger.GetLogger(nameof(RoslynUtil)).Error(e, "Unable to verify version .Net Framework");
          return false;
        }
      });

    public static void WarmUpRoslyn(ILogger logger)
    {
      if (!IsCorrectVersionFrameworkForLambda.Value)
        return;
      AssemblyMetadata assemblyMetadata = null, secondAssemblyMetadata = null;
      try
      {
        // The program uses a LINQ lambda, so it references the assemblies of both System.Object
        // and Enumerable. The diagnostics and the emitted bytes are discarded.
        var code = "\r\nusing System;\r\nusing System.Linq;\r\npublic class Lambda\r\n{\r\n\tpublic static void Main()\r\n\t{\r\n\t\tdefault(int[]).Select(x=>-x);\t\r\n\t}\r\n}";
        var tree = CSharpSyntaxTree.ParseText(code, null, "");
        assemblyMetadata = AssemblyMetadata.CreateFromFile(typeof(object).Assembly.Location);
        secondAssemblyMetadata = AssemblyMetadata.CreateFromFile(typeof(System.Linq.Enumerable).Assembly.Location);
        var compilation = CSharpCompilation.Create("WarmUp", new[] { tree }, new[] { assemblyMetadata.GetReference(), secondAssemblyMetadata.GetReference() });
        var diagnostics = compilation.GetDiagnostics();
        using (var stream = new MemoryStream())
        {
          var result = compilation.Emit(stream);
          var diagnostic = result.Diagnostics.Select(x => x.GetMessage()).ToArray();
        }
        logger.Info("Roslyn warmed up");
      }
      catch (Exception e)
      {
        // Any failure is only logged as a warning; the metadata is still disposed in finally.
        logger.Warn(e, ExceptionOrigin.ExCatch, "Roslyn did not warm up");
      }
      finally
      {
        assemblyMetadata?.Dispose();
        secondAssemblyMetadata?.Dispose();
      }
    }

    private static bool CheckFor46PlusVersion(int releaseKey)
    {
      return releaseKey >= NET46KEY;
    }
  }
}
