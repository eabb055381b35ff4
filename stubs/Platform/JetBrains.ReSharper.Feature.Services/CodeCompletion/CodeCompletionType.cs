// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.CodeCompletionType): the
// kinds of completion a user invokes.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion
{
  public enum CodeCompletionType
  {
    BasicCompletion,
    SmartCompletion,
    ImportCompletion
  }
}
