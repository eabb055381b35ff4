// Stand-in for the IDE platform's code-made views (JetBrains.UI.SrcView.Automation.ViewControl<T>): a WPF control whose
// content a subclass renders for the automation (view model) T. Plain.
using System.Windows;
using System.Windows.Controls;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Automation
{
  public abstract class ViewControl<T> : ContentControl
  {
    protected abstract UIElement OnRenderView(Lifetime lifetime, T automation);
  }
}
