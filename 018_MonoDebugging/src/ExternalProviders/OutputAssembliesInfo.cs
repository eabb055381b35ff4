/*
 * Groups output assembly infos by assembly name in a case-insensitive lookup built once in the
 * constructor. Each query reads the group for AssemblyNameInfo.Name and takes its first entry, or
 * the first one with a project directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.OutputAssemblies;
using JetBrains.Annotations;
using JetBrains.Metadata.Utils;

namespace Mono.Debugging.ExternalProviders
{
  /// <summary>
  /// The assemblies the user's projects build, found by assembly name (ignoring case). EmptyInstance stands for "not
  /// known" (no IDE connection), not for "no projects".
  /// </summary>
  public class OutputAssembliesInfo : IOutputAssembliesInfo
  {
    public static readonly OutputAssembliesInfo EmptyInstance = new OutputAssembliesInfo(new DebuggerOutputAssemblyInfo[0]);

    private readonly ILookup<string, DebuggerOutputAssemblyInfo> myAssemblies;

    public OutputAssembliesInfo([NotNull] IEnumerable<DebuggerOutputAssemblyInfo> assemblies)
    {
      // ToLookup keeps duplicates: "Foo" and "foo" share one group in input order, so
      // FirstOrDefault picks the earlier one.
      myAssemblies = assemblies.ToLookup(x => x.AssemblyName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Duplicates count separately: entries "A", "a" and "B" form 2 groups but give Count 3.
    /// </summary>
    public int Count => myAssemblies.Sum(x => x.Count());

    /// <summary>
    /// A missing name gives an empty sequence, not an exception.
    /// </summary>
    public IEnumerable<DebuggerOutputAssemblyInfo> GetOutputAssemblies(AssemblyNameInfo assemblyNameInfo) => myAssemblies[assemblyNameInfo.Name];

    public DebuggerOutputAssemblyInfo TryOutputAssemblyInfo(AssemblyNameInfo assemblyNameInfo) => GetOutputAssemblies(assemblyNameInfo).FirstOrDefault();

    /// <summary>
    /// Returns the whole info, or null when no entry for the name has a ProjectDirectory.
    /// </summary>
    public DebuggerOutputAssemblyInfo TryGetProjectDirectory(AssemblyNameInfo assemblyNameInfo) =>
      GetOutputAssemblies(assemblyNameInfo).FirstOrDefault(x => x.ProjectDirectory != null);
  }
}
