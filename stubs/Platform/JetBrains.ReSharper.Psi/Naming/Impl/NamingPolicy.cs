// Stand-in for the IDE's naming (JetBrains.ReSharper.Psi.Naming.Impl.NamingPolicy): how names of a kind are made.
// Plain: named.
namespace JetBrains.ReSharper.Psi.Naming.Impl
{
  public class NamingPolicy
  {
    public NamingPolicy(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }
}
