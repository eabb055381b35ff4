// Stand-in for the IDE platform's documents (JetBrains.DocumentModel.Impl.IInMemoryDocumentFactory,
// InMemoryDocumentFactory): makes documents that live in memory only.
namespace JetBrains.DocumentModel.Impl
{
  public interface IInMemoryDocumentFactory
  {
    IDocument CreateSimpleDocumentFromText(string text, string moniker);
  }

  public class InMemoryDocumentFactory : IInMemoryDocumentFactory
  {
    public IDocument CreateSimpleDocumentFromText(string text, string moniker) => new Document(text, moniker);
  }
}
