// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common.ExtractMethodAnalysisResult): what the analysis of the
// extracted code found: its return value. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common
{
  public class ExtractMethodAnalysisResult
  {
    public ExtractMethodAnalysisResult(ExtractMethodReturnValueParameter returnValueParameter)
    {
      ReturnValueParameter = returnValueParameter;
    }

    public ExtractMethodReturnValueParameter ReturnValueParameter { get; }
  }
}
