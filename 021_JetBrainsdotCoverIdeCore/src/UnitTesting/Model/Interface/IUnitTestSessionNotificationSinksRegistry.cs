using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Session;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  public interface IUnitTestSessionNotificationSinksRegistry
  {
    /// <summary>
    /// The session's sink, made on first request; it lives as long as the session.
    /// </summary>
    INotificationsSink GetOrCreateNotificationsSink(IUnitTestSession session);
  }
}
