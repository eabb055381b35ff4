// Stand-in for the maker's metadata library (JetBrains.Metadata.Access.IMetadataAccess queries): the row of a
// MethodSpec token — the generic method it instantiates and the instantiation signature.
using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using JetBrains.Metadata.Access.ILReader;

namespace JetBrains.Metadata.Access
{
  public struct MethodSpecProperties
  {
    public MethodSpecProperties(MetadataToken method, byte[] signature)
    {
      Method = method;
      Signature = signature;
    }

    /// <summary>The MethodDef or MemberRef token of the generic method.</summary>
    public MetadataToken Method { get; }
    public byte[] Signature { get; }
  }

  public static class MetadataAccessEx
  {
    public static MethodSpecProperties GetMethodSpecProperties(this IMetadataAccess access, MetadataToken token)
    {
      if (!token.IsMethodSpec)
        throw new ArgumentException($"{token} is not a MethodSpec token", nameof(token));
      if (!(access is ILReaderMetadataAccess ilAccess))
        throw new NotSupportedException("Only metadata read from an image can be queried");
      using (var peReader = new PEReader(new MemoryStream(ilAccess.Image)))
      {
        var reader = peReader.GetMetadataReader();
        var spec = reader.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle((int) token.Rid));
        var method = new MetadataToken((uint) MetadataTokens.GetToken(spec.Method));
        return new MethodSpecProperties(method, reader.GetBlobBytes(spec.Signature));
      }
    }
  }
}
