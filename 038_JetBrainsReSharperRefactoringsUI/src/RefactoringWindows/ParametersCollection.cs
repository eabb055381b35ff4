/*
 * Exposes the extract-method model's parameter list property as an automation object, so the panel
 * can hand it to an EitherControl for display.
 */
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class ParametersCollection : AAutomation
  {
    public ParametersCollection(ExtractMethodOptionsModel observableCollection)
    {
      Parameters = observableCollection.Parameters;
    }

    public IRdProperty<ExtractMethodParameterListModel> Parameters { get; set; }
  }
}
