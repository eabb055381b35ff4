/*
 * Describes a loaded module by id, with the path of its IL image and the path of its native image.
 * Each path is paired with a PDB signature GUID and the PDB path recorded at build time. Nothing
 * changes after construction.
 */
using System;

namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class ModuleLoad
  {
    public ModuleLoad(ulong id, string ilPath, Guid managedPdbSignature, string managedPdbBuildPath,
      string nativePath, Guid nativePdbSignature, string nativePdbBuildPath)
    {
      Id = id;
      IlPath = ilPath;
      ManagedPdbSignature = managedPdbSignature;
      ManagedPdbBuildPath = managedPdbBuildPath;
      NativePath = nativePath;
      NativePdbSignature = nativePdbSignature;
      NativePdbBuildPath = nativePdbBuildPath;
    }

    public ulong Id { get; }
    public string IlPath { get; }
    public Guid ManagedPdbSignature { get; }
    public string ManagedPdbBuildPath { get; }
    public string NativePath { get; }
    public Guid NativePdbSignature { get; }
    public string NativePdbBuildPath { get; }
  }
}
