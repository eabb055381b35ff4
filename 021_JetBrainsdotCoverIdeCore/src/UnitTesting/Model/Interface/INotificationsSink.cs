using System;
using System.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  public enum NotificationType
  {
    Operation,
    Error,
    Warning
  }

  /// <summary>
  /// The messages shown to the user: operations in progress, errors and warnings, each as (type, text).
  /// </summary>
  public interface INotificationsSink
  {
    IReadonlyListEvents<Pair<NotificationType, string>> Notifications { get; }

    /// <summary>
    /// Shown until the task ends.
    /// </summary>
    void AddOperationNotification(string operationName, Task operationTask);

    void AddOperationNotification(string operationName, Lifetime operationLifetime);

    /// <summary>
    /// Shown until the returned object is disposed.
    /// </summary>
    IDisposable AddOperationNotification(string operationName);

    void AddErrorNotification(string message);

    void AddErrorNotification(string message, Lifetime lifetime);

    void AddWarningNotification(string message);

    void AddWarningNotification(string message, Lifetime lifetime);

    void ClearErrorsAndWarnings();
  }
}
