// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions.ILookupOption): an option
// of a completion session shown under the lookup's items.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions
{
  public interface ILookupOption
  {
    string Text { get; }
  }
}
