// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.IExternalIntellisenseHost): the host editor's own completion,
// which a lookup's actions defer to.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion
{
  public interface IExternalIntellisenseHost
  {
  }
}
