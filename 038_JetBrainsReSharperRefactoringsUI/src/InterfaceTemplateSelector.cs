/*
 * Template selector that, for framework-element containers, looks up a DataTemplate keyed by the
 * item's type, then by its interfaces, through the container's resources; other containers get
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class InterfaceTemplateSelector : DataTemplateSelector
  {
    // Public members

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      var control = container as FrameworkElement;
      if (control != null)
        return InterfaceTemplateSelectorUtil.FindDataTemplate(item, type => control.TryFindResource(new DataTemplateKey(type)) as DataTemplate);
      return null;
    }
  }
}
