/*
 * Exposes the file handle of the storage used by ETW streaming.
 */
using Microsoft.Win32.SafeHandles;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IEtwStreamingStorage
  {
    SafeFileHandle StorageFileHandle { get; }
  }
}
