// Stand-in for the maker's metadata library (JetBrains.Metadata.Debug.HashAlgorithms): the ids of the checksum
// algorithms of source documents in PDBs (the values of the Portable PDB format).
using System;

namespace JetBrains.Metadata.Debug
{
  public static class HashAlgorithms
  {
    public static readonly Guid Md5 = new Guid("406ea660-64cf-4c82-b6f0-42d48172a799");
    public static readonly Guid Sha1 = new Guid("ff1816ec-aa5e-4d10-87f7-6f4963833460");
    public static readonly Guid Sha256 = new Guid("8829d00f-11b8-4213-878b-770e8597ac16");
  }
}
