/*
 * Declares a COM-visible class that demands full trust from callers; its members are marked as
 * used implicitly, so they aren't flagged as unused.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptHandler
    {
        public ScriptHandler(PopupHelper popupHelper)
        {
        }

        public void Navigate(string url)
        {
        }
    }
}
