using System.Collections.Generic;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  public interface IWorkspaceFactory
  {
    /// <summary>
    /// Starts a workspace whose messages go to the sinks; it lives until the definition is terminated.
    /// </summary>
    bool CreateWorkspace(IEnumerable<INotificationsSink> notificationsSinks, out LifetimeDefinition lifetimeDefinition, out IWorkspace workspace);
  }
}
