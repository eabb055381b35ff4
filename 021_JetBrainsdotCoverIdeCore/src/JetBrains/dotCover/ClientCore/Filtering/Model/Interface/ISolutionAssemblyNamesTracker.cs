using System.Collections.Generic;

namespace JetBrains.dotCover.ClientCore.Filtering.Model.Interface
{
  public interface ISolutionAssemblyNamesTracker
  {
    /// <summary>
    /// The names of the assemblies the solution's projects build, as they are now.
    /// </summary>
    IReadOnlyCollection<string> AssemblyNames { get; }
  }
}
