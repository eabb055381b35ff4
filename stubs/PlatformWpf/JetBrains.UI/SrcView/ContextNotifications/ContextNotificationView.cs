// Stand-in for the IDE platform's context notifications
// (JetBrains.UI.SrcView.ContextNotifications.ContextNotificationView<T>): the view of a notification model T, whose WPF
// control a subclass makes. Plain.
using System.Windows.Controls;

namespace JetBrains.UI.SrcView.ContextNotifications
{
  public abstract class ContextNotificationView<T>
  {
    public abstract Control CreateControl();
  }
}
