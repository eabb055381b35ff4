/*
 * Supplies snapshot store locations as an observable current store path and a sequence of older
 * store paths.
 */
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>
  /// Provides access to session settings.
  /// </summary>
  public interface ISessionsSettingsProvider
  {
    IProperty<FileSystemPath> CurrentSnapshotsStore { get; }

    IEnumerable<FileSystemPath> OldStorePaths { get; }
  }
}
