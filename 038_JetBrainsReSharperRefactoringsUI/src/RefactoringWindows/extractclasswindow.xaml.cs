/*
 * A modal extract-class view that moves focus to its first element once loaded. On every resize it
 * compares the container's desired and actual heights, and sets the preview list's width to 0 or
 * 60 accordingly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.ExtractClass.UI;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
    /// <summary>
    /// Interaction logic for ExtractClassWindow.xaml
    /// </summary>
    [View(ViewKind.Modal)]
    public partial class ExtractClassWindow : UserControl, IView<ExtractClassViewModel>
    {
        /// <summary>
        /// Tolerance in device-independent units used when comparing the container's desired height
        /// with its actual height.
        /// </summary>
        const double margin = 20;

        public ExtractClassWindow()
        {
            InitializeComponent();

            SizeChanged += HostSizeChanged;

            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        void HostSizeChanged(object sender, EventArgs e)
        {
            // If no element named Preview exists, the resize handler changes nothing; if only the
            // container is missing, the preview width becomes 60.
            ListBox previewList = FindName("Preview") as ListBox;
            if (previewList != null)
            {
                ListView extractClassContainer = FindName("ExtractClassContainer") as ListView;
                if (extractClassContainer != null)
                {
                    // Example: desired 300, actual 290 gives 280 < 290, so width 0; desired 400,
                    // actual 290 gives 380, so width 60.
                    if (extractClassContainer.DesiredSize.Height - margin < extractClassContainer.ActualHeight)
                    {
                        previewList.Width = 0;
                        return;
                    }
                }

                previewList.Width = 60;
            }
        }
    }
}
