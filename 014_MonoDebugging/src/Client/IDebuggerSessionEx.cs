/*
 * Runs an action with custom notifications set to the given mode, then sets the opposite mode,
 * even when the action throws.
 */
using System;

namespace Mono.Debugging.Client
{
  public static class IDebuggerSessionEx
  {
    public static T WithCustomNotificationsMode<T>(this IDebuggerSession session, bool enabledNotifications, Func<T> action)
    {
      session.SetEnableCustomNotification(enabledNotifications);
      try
      {
        return action();
      }
      finally
      {
        session.SetEnableCustomNotification(!enabledNotifications);
      }
    }
  }
}
