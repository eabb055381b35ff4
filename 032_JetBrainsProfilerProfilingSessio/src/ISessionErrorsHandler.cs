/*
 * Holds one callback for each session failure: no write permissions, a missing directory, a failed
 * profile, or a failed move to storage.
 */
namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface ISessionErrorsHandler
  {
    void NoWritePermissions();
    void SessionDirectoryDoesNotExist();
    void FailedProfile(string message);
    void MoveToStorageFailed(string originalPath);
  }
}
