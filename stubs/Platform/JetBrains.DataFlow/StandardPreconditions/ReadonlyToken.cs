// Stand-in for the maker's data-flow library (JetBrains.DataFlow.StandardPreconditions.ReadonlyToken): the key with
// which the owner of a read-only collection or property changes it.
namespace JetBrains.DataFlow.StandardPreconditions
{
  public sealed class ReadonlyToken
  {
    public ReadonlyToken(string id)
    {
      Id = id;
    }

    public string Id { get; }

    public override string ToString() => Id;
  }
}
