// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.ISpecificCompletionSorter): a sorting of a lookup's items that
// a completion session asks for.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion
{
  public interface ISpecificCompletionSorter
  {
  }
}
