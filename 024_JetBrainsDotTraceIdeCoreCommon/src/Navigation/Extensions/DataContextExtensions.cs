/*
 * Shows a text message as a modal popup menu with no items, whose no-items banner holds the
 * message, placed against the data context's popup source when one is provided.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Application.UI.DataContext;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DotTrace.DataStructures;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.DotTrace.Ide.Core.Common.Navigation.Extensions
{
    public static class DataContextExtensions
    {
        public static void ShowContextMessage(this IDataContext dataContext, string message)
        {
            var popupMenus = dataContext.GetDotTraceComponent<JetPopupMenus>();
            var popupMenu = popupMenus.Create();
            var popupWindowContextSource = dataContext.GetData(UIDataConstants.PopupWindowContextSource);
            if (popupWindowContextSource != null)
                popupMenu.PopupWindowContextSource = popupWindowContextSource;
            popupMenu.NoItemsBanner = WindowlessControlAutomation.Create(message);
            // The read lock is held for the whole modal call, until the popup closes.
            using (ReadLockCookie.Create())
                popupMenus.ShowModal(popupMenu, JetPopupMenu.ShowWhen.SourceControlIsSelected);
        }
    }
}
