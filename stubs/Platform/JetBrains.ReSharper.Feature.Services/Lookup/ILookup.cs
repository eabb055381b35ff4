// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.ILookup): an open completion
// list.
namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public interface ILookup : System.IDisposable
  {
    bool IsClosed { get; }

    void Close();
  }
}
