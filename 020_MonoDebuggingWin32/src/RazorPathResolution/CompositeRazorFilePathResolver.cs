/*
 * Tries each registered Razor path resolver in turn and returns the first non-null full path.
 * Absolute paths come back as given, and non-Razor relative paths yield null before any resolver
 * is asked.
 */
using System;
using System.Collections.Generic;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Win32.Utils;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.RazorPathResolution
{
  public class CompositeRazorFilePathResolver : IRazorFilePathResolver
  {
    private readonly ConcurrentList<IRazorFilePathResolver> myPathResolvers;
    public IEnumerable<IRazorFilePathResolver> PathResolvers => myPathResolvers;
    private readonly ILogger myLogger = Logger.GetLogger<CompositeRazorFilePathResolver>();

    public CompositeRazorFilePathResolver()
    {
      myPathResolvers = new ConcurrentList<IRazorFilePathResolver>();
    }

    public string ResolveFileFullPath(string path)
    {
      if (FileSystemPath.TryParse(path).IsAbsolute) return path;
      if (!path.IsRazorFile()) return null;
      
      myLogger.Verbose($"Resolve FullPath for {path} started");
      foreach (var resolver in myPathResolvers)
      {
        // An exception from one resolver is logged and the loop moves on, so one failing resolver
        // does not stop later ones from answering. A null result likewise moves on to the next
        // resolver.
        try
        {
          var result = resolver.ResolveFileFullPath(path);
          if (result == null) continue;
          myLogger.Verbose($"{path} resolved to {result} successfully");
          return result;
        }
        catch (Exception e)
        {
          myLogger.Error(e, $"Failed to resolve FullPath for {path}");
        }
      }
      
      // Reached when the list is empty or when every resolver returned null or threw.
      myLogger.Warn($"Could not resolve FullPath for {path}");
      return null;
    }
    
    public void AddResolver(IRazorFilePathResolver resolver)
    {
      myPathResolvers.Add(resolver);
    }
  }
}
