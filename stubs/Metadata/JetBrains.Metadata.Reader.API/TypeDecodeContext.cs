// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.TypeDecodeContext): the generic parameters a
// method's tokens are decoded against, so that !n and !!n in a member reference name the method's own parameters.
using JetBrains.Metadata.Access;
using System.Reflection.Metadata.Ecma335;

namespace JetBrains.Metadata.Reader.API
{
  public sealed class TypeDecodeContext
  {
    private TypeDecodeContext(GenericContext context)
    {
      Context = context;
    }

    internal GenericContext Context { get; }

    public static TypeDecodeContext CreateContextFromMethod(MethodSpecification method) => CreateContextFromMethod(method.Method);

    public static TypeDecodeContext CreateContextFromMethod(IMetadataMethod method) =>
      new TypeDecodeContext(new GenericContext(method.DeclaringType.GenericParameters, method.GenericArguments));
  }

  public static class TypeDecodeContextEx
  {
    public static MethodSpecification GetMethodFromToken(this IMetadataAssemblyInternals assembly, MetadataToken token, TypeDecodeContext context) =>
      assembly is MetadataAssembly metadata
        ? metadata.ResolveMethod(MetadataTokens.EntityHandle((int) token.Value), context?.Context ?? GenericContext.Empty)?.MethodSpecification
        : assembly.GetMethodFromToken(token);
  }
}
