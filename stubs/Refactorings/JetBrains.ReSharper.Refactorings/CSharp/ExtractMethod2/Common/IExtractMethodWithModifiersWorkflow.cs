// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common.IExtractMethodWithModifiersWorkflow): an
// extract-method workflow that can change the method's modifiers: whether the method may be private.
namespace JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common
{
  public interface IExtractMethodWithModifiersWorkflow : IExtractMethodWorkflow
  {
    bool EnablePrivate { get; }
  }
}
