// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common.ExtractMethodOptionsViewControlModel): the automation
// of the extract-method options page. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.CSharp.ExtractMethod2.Common
{
  public class ExtractMethodOptionsViewControlModel : AAutomation
  {
    public ExtractMethodOptionsViewControlModel(IExtractMethodWorkflow workflow, ExtractMethodOptionsModel model)
    {
      Workflow = workflow;
      Model = model;
    }

    public IExtractMethodWorkflow Workflow { get; }
    public ExtractMethodOptionsModel Model { get; }
  }
}
