// Stand-in for the IDE platform's action manager (JetBrains.Application.UI.Actions.ActionManager.ShellComponentsEx):
// the shell's action manager.
using JetBrains.Application.Components;

namespace JetBrains.Application.UI.Actions.ActionManager
{
  public static class ShellComponentsEx
  {
    public static IActionManager ActionManager(this IComponentContainer components) => components.GetComponent<IActionManager>();
  }
}
