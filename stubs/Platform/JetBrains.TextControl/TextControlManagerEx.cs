// Stand-in for the IDE platform's text controls (JetBrains.TextControl): the text control manager among a container's
// components.
using JetBrains.Application.Components;

namespace JetBrains.TextControl
{
  public static class TextControlManagerEx
  {
    public static ITextControlManager TextControlManager(this IComponentContainer container) => container.GetComponent<ITextControlManager>();
  }
}
