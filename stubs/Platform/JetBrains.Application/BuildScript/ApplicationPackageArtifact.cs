// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.Application.ApplicationPackageArtifact):
// the files that a package installs. Read from a catalogue storage whose lines are
// "<install path relative to the deployed folder>" or "<install path><TAB><assembly name>".
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util.Storage.StructuredStorage;

namespace JetBrains.Application.BuildScript.Application
{
  public sealed class ApplicationPackageArtifact
  {
    public ApplicationPackageArtifact(IStructuredStorage storage)
    {
      Files = storage.Lines.Select(line => line.Split('\t'))
        .Select(cells => new ApplicationPackageFile(cells[0].Trim(), cells.Length > 1 ? cells[1].Trim() : null))
        .ToList();
    }

    public IList<ApplicationPackageFile> Files { get; }
  }

  public sealed class ApplicationPackageFile
  {
    public ApplicationPackageFile(string localInstallPath, string assemblyName)
    {
      LocalInstallPath = localInstallPath;
      AssemblyName = assemblyName;
    }

    public string LocalInstallPath { get; }

    /// <summary>The assembly's name; null for a file that is not an assembly.</summary>
    public string AssemblyName { get; }
  }
}
