/*
 * Resolves a relative Razor file path to a full path under the module's project directory, but
 * only when the module embeds that file as a manifest resource. The relative path becomes a
 * resource name (assembly name, a dot, then the path with separators turned into dots). That name
 * is looked up among the module's manifest resources, and on a match the path is joined onto the
 * project directory. The project directory, the output-assemblies info it comes from and the base
 * namespace are looked up lazily and kept in fields for later calls. Failures inside Logger.Catch
 * lead to a null result.
 */
using System;
using System.Linq;
using System.Text;
using Debugger.Common.MetadataAndPdb;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Win32.Utils;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.RazorPathResolution
{
  public class EmbeddedRazorFilePathResolver : IRazorFilePathResolver
  {
    private static readonly char ourPathSeparatorChar = FileSystemPath.PathSeparatorChar;
    
    private readonly IOutputAssembliesProvider myOutputAssembliesProvider;
    private readonly DebuggerModuleMetadata myAssembly;
    private readonly ILogger myLogger = Logger.GetLogger<EmbeddedRazorFilePathResolver>();
    private string myBaseNamespace;
    private FileSystemPath myProjectDirectory;
    private IOutputAssembliesInfo myOutputAssembliesInfo;

    public EmbeddedRazorFilePathResolver([NotNull] DebuggerModuleMetadata assembly, [NotNull] IOutputAssembliesProvider outputAssembliesProvider)
    {
      myAssembly = assembly;
      myOutputAssembliesProvider = outputAssembliesProvider;
    }

    public string ResolveFileFullPath(string path)
    {
      if (FileSystemPath.TryParse(path).IsAbsolute) return path;
      if (!path.IsRazorFile()) return null;

      var projectDirectory = GetProjectDirectory();
      if (projectDirectory == null) return null;

      var razorFilePath = path;
      var expectedBaseNamespace = GetBaseNamespace();
      
      // Example, with separator \ and assembly name Web: the path \Pages\Index.cshtml gives the
      // base "Web.", loses its leading separator and has its separators rewritten, yielding
      // "Web.Pages.Index.cshtml".
      var builder = new StringBuilder(expectedBaseNamespace.Length + razorFilePath.Length);
      builder.Append(expectedBaseNamespace);
      if (razorFilePath.StartsWith(FileSystemPath.PathSeparatorChar.ToString(), StringComparison.Ordinal))
        builder.Append(razorFilePath, 1, razorFilePath.Length - 1);
      else
        builder.Append(razorFilePath);
      
      // Starts after the base so that only the path part is rewritten.
      for (var i = expectedBaseNamespace.Length; i < builder.Length; i++)
        if (builder[i] == ourPathSeparatorChar)
          builder[i] = FileSystemPathParser.DOT;
      var namespace_ = builder.ToString();
      // With no embedded resource of that name, this module does not own the file. Returning null
      // lets a composite resolver move on to the next resolver.
      if (TryGetManifestResource(namespace_) == null) return null;
      
      // Leading separators are trimmed so the path is appended beneath the project directory.
      return projectDirectory.Combine(razorFilePath.TrimStart(ourPathSeparatorChar)).FullPath;
    }

    [CanBeNull]
    private IMetadataManifestResource TryGetManifestResource([NotNull] string candidate)
    {
      // Resource names must match exactly with case-sensitive equality. A missing assembly or
      // metadata gives null, as does any failure caught by Logger.Catch.
      return Logger.Catch(() => myAssembly?.MetadataAssembly?
        .GetManifestResources().FirstOrDefault(resource => resource.Name.Equals(candidate)));
    }

    [CanBeNull]
    private FileSystemPath GetProjectDirectory()
    {
      if (myProjectDirectory != null) return myProjectDirectory;

      var outputAssembliesInfo = GetOutputAssembliesInfo();
      if (outputAssembliesInfo == null) return null;
      
      return Logger.Catch(() =>
      {
        var assemblyName = myAssembly?.MetadataAssembly?.AssemblyName;
        if (assemblyName == null) return null;
        myProjectDirectory = FileSystemPath.TryParse(outputAssembliesInfo.TryGetProjectDirectory(assemblyName).ProjectDirectory);
        if (myProjectDirectory.IsNullOrEmpty()) return null;

        return myProjectDirectory;
      });
    }

    [CanBeNull]
    private IOutputAssembliesInfo GetOutputAssembliesInfo()
    {
      // Prefers the provider's cached info; otherwise it blocks on the asynchronous
      // GetOutputAssemblies through Result. A failure is logged and returns null, leaving the
      // field unset so the next call tries again.
      if (myOutputAssembliesInfo != null) return myOutputAssembliesInfo;

      if (myOutputAssembliesProvider.CachedOutputAssembliesInfo != null)
        return myOutputAssembliesInfo = myOutputAssembliesProvider.CachedOutputAssembliesInfo;
      try
      {
        myLogger.Verbose("myOutputAssembliesProvider.GetOutputAssemblies().Result started");
        myOutputAssembliesInfo = myOutputAssembliesProvider.GetOutputAssemblies().Result;
        myLogger.Verbose("myOutputAssembliesProvider.GetOutputAssemblies().Result ended");
        return myOutputAssembliesInfo;
      }
      catch (Exception e)
      {
        myLogger.Error(e, "Failed to GetOutputAssemblies");
        return null;
      }
    }

    [NotNull]
    private string GetBaseNamespace()
    {
      // Falls back to an empty string so the result is never null. A module without an assembly
      // name gets an empty base, which makes the resource name the rewritten path alone.
      if (myBaseNamespace != null) return myBaseNamespace;

      return Logger.Catch(() =>
      {
        var assembly = myAssembly?.MetadataAssembly;
        if (assembly == null) return null;
        myBaseNamespace = assembly.AssemblyName != null
          ? $"{assembly.AssemblyName.Name}."
          : string.Empty;
        return myBaseNamespace;
      }) ?? string.Empty;
    }
  }
}
