// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.IImageBodyReader): what reads method bodies
// from an assembly's image, and is disposed with it.
using System;
using JetBrains.Metadata.IL;

namespace JetBrains.Metadata.Reader.API
{
  public interface IImageBodyReader : IDisposable
  {
    /// <summary>Null for a method without a body.</summary>
    IMethodBody GetMethodBody(IMetadataMethod method);
  }
}
