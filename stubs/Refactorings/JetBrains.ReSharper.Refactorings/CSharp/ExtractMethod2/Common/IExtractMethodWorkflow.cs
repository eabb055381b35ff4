// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common.IExtractMethodWorkflow): an extract-method workflow:
// the file of the code, what its analysis found and the naming policy of methods.
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Naming.Impl;

namespace JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common
{
  public interface IExtractMethodWorkflow : IRefactoringWorkflow
  {
    IPsiSourceFile SourceFile { get; }
    ExtractMethodAnalysisResult AnalysisResult { get; }
    NamingPolicy NamingPolicy { get; }
  }
}
