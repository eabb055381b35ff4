/*
 * Runs the "Navigate to Code" action for a call tree selection by handing the selected node's uid
 * to the INavigateToCode component of the active snapshot. The constructor maps each container
 * published by the snapshot tracker into a Snapshot that holds that component, and keeps the
 * latest one in a sink tied to the lifetime. Available and Execute both read this same cached
 * value, so they see the same snapshot.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;
using JetBrains.DotTrace.DataStructures.CallTree.Actions;
using JetBrains.DotTrace.DataStructures.Navigation;
using JetBrains.DotTrace.DataStructures.ViewModelSharedInterfaces;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;


namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
    [ShellComponent]
    public class IdeDoubleClickAndEnterLogic : IDoubleClickAndEnterLogic
    {
        private readonly JetPopupMenus myPopupMenus;
        private readonly IDataSink<Snapshot> myCurrentSnapshot;

        /// <summary>
        /// Holder for the navigation component looked up in the active container; its
        /// NavigateToCode is null when the container has none.
        /// </summary>
        private class Snapshot
        {
            public INavigateToCode NavigateToCode;
        }

        public IdeDoubleClickAndEnterLogic(Lifetime lifetime, JetPopupMenus popupMenus, IActiveSnapshotComponentTracker activeSnapshotComponentTracker)            
        {
            myPopupMenus = popupMenus;
            myCurrentSnapshot = activeSnapshotComponentTracker.Provider.TransformSafe(c => new Snapshot {NavigateToCode = c.TryGetComponent<INavigateToCode>()}, null).ToSink(lifetime);
        }

        public bool ShowActionInMenu => true;

        public virtual string GetActionText(CurrentSelection selection)
        {
            return "Navigate to Code";
        }

        public bool Available(CurrentSelection selection, ICallTreeCommandsExecutor commandExecutor, bool relativeToSelection)
        {
            if (selection.SelectedUid != null)
            {
                // Returns false when there is no snapshot value or no navigation component, as
                // well as when the component refuses the uid.
                return myCurrentSnapshot.Value?.NavigateToCode?.CanNavigate(selection.SelectedUid.Value) ?? false;
            }

            return false;
        }

        public void Execute(IDataContext context)
        {
            var current = myCurrentSnapshot.Value;
            // With no snapshot value Execute returns silently and shows no message.
            if (current == null)
            {
                return;
            }

            if (current.NavigateToCode == null)
            {
                // The snapshot exists but offers no navigation component, so the user is told that
                // navigation is unavailable instead.
                NavigationMessages.ShowResharperUnavailable(myPopupMenus);
            }
            else
            {
                var selection = CallTreeCommandsExecutorHelpers.GetCurrentCallTreeSelection(context);
                if (selection.SelectedUid != null)
                {
                    current.NavigateToCode.Navigate(selection.SelectedUid.Value);
                }
            }
        }
    }
}
