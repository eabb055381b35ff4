/*
 * Describes output assemblies and how they are obtained. IOutputAssembliesInfo looks up entries by
 * assembly name. IOutputAssembliesProvider produces an info object asynchronously, with or without
 * a timeout, and exposes a cached instance that may be null.
 */
using System;
using System.Threading.Tasks;
using Debugger.Common.OutputAssemblies;
using JetBrains.Annotations;
using JetBrains.Metadata.Utils;
using Mono.Debugging.Utils;

namespace Mono.Debugging.ExternalProviders
{
  public interface IOutputAssembliesInfo {
    int Count { get; }
    [CanBeNull]
    DebuggerOutputAssemblyInfo TryGetProjectDirectory([NotNull] AssemblyNameInfo assemblyNameInfo);

    /// <summary>
    /// Returns a sequence that is never null and whose items are never null, though it may be
    /// empty.
    /// </summary>
    [NotNull, ItemNotNull]
    System.Collections.Generic.IEnumerable<DebuggerOutputAssemblyInfo> GetOutputAssemblies([NotNull] AssemblyNameInfo assemblyNameInfo);

    [CanBeNull]
    DebuggerOutputAssemblyInfo TryOutputAssemblyInfo([NotNull] AssemblyNameInfo assemblyNameInfo);
  }

  public interface IOutputAssembliesProvider {
    Task<IOutputAssembliesInfo> GetOutputAssemblies();
    Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout);
    [CanBeNull]
    IOutputAssembliesInfo CachedOutputAssembliesInfo { get; }
  }
}
