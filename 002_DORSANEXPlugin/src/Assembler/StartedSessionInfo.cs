/*
 * Mutable struct returned by StartSession, holding the session id, a file handle and a detach
 * event name.
 */
using DORSANEX.Plugin.Model.Id;
using Microsoft.Win32.SafeHandles;

namespace DORSANEX.Plugin.Assembler
{
  public struct StartedSessionInfo
  {
    public SessionId SessionId;
    public SafeFileHandle Handle;
    public string DetachEventName;    
  }
}
