/*
 * Defines the handler signature for mouse hover events, taking sender and arguments.
 */
namespace JetBrains.Diagramming.Wrapper
{
  public delegate void MouseHoverEvent(object sender, MouseHoverEventArgs args);
}
