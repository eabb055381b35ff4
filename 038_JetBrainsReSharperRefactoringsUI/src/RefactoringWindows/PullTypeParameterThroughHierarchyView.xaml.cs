/*
 * Code-behind for a view whose only added member is a plain list of problem node presentations,
 * settable without any change notification.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using JetBrains.ReSharper.Refactorings.Common;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for PullTypeParameterThroughHierarchyView.xaml
  /// </summary>
  public partial class PullTypeParameterThroughHierarchyView : UserControl
  {
    public IList<ProblemNodePresentation> Usages { get; set; }
  }
}
