// Stand-in for the IDE's naming (JetBrains.ReSharper.Psi.Naming.Impl.NamingPolicyProvider): the naming rules of a
// source file. Plain: it keeps the file.
namespace JetBrains.ReSharper.Psi.Naming.Impl
{
  public class NamingPolicyProvider
  {
    public NamingPolicyProvider(IPsiSourceFile sourceFile)
    {
      SourceFile = sourceFile;
    }

    public IPsiSourceFile SourceFile { get; }
  }
}
