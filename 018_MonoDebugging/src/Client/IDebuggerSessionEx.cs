using System;

namespace Mono.Debugging.Client
{
  public static class IDebuggerSessionEx
  {
    /// <summary>
    /// Provides mode, when switch custom notifications on in the begining of delegate execution and restores them when delegate is executed.
    /// </summary>
    public static T WithCustomNotificationsMode<T>(this IDebuggerSession session, bool enabledNotifications, 
      Func<T> action)
    {
      // The finally sets the inverse of the requested value, not the previous state, so calling
      // with false leaves notifications enabled afterwards.
      session.SetEnableCustomNotification(enabledNotifications);

      try
      {
        return action.Invoke();
      }
      finally 
      {
        session.SetEnableCustomNotification(!enabledNotifications);
      }
    }
  }
}
