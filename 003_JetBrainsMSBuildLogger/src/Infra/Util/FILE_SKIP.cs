/*
 * Flag bits for SetFileCompletionNotificationModes; AsyncPipeReader passes the
 * skip-completion-port flag.
 */
namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal static class FILE_SKIP
  {
    internal static readonly byte FILE_SKIP_COMPLETION_PORT_ON_SUCCESS = 0x1;
    internal static readonly byte FILE_SKIP_SET_EVENT_ON_HANDLE = 0x2;
  }
}
