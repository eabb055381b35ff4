// Stand-in for the maker's data-flow library (JetBrains.DataFlow.StandardPreconditions.ReadonlyToken): the key that the
// owner of a read-only property writes it with.
namespace JetBrains.DataFlow.StandardPreconditions
{
  public sealed class ReadonlyToken
  {
    public ReadonlyToken(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }
}
