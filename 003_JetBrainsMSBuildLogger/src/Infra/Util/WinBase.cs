/*
 * Win32 flag constants for named pipe creation (access direction, byte or message mode) and for
 * RegisterWaitForSingleObject, held as static readonly uints. They are passed to calls such as
 * CreateNamedPipeW, where the access flags are OR-ed with raw file flags.
 */
using System;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal static class PIPE_ACCESS
  {
    internal static readonly uint PIPE_ACCESS_DUPLEX = 0x3;
    internal static readonly uint PIPE_ACCESS_INBOUND = 0x1;
    internal static readonly uint PIPE_ACCESS_OUTBOUND = 0x2;
  }

  internal static class PIPE_TYPE
  {
    internal static readonly uint PIPE_TYPE_BYTE = 0x0000;
    /// <summary>
    /// Byte mode (0) is what OpenReaderPipe uses, which is why the reader must rebuild packet
    /// boundaries itself from the headers.
    /// </summary>
    internal static readonly uint PIPE_TYPE_MESSAGE = 0x00000004;
  }

  [NoReorder]
  internal static class RegisterWaitForSingleObjectFlags
  {
    internal static readonly uint WT_EXECUTEDEFAULT = 0x00000000;

    [Obsolete("This flag is not used.")]
    internal static readonly uint WT_EXECUTEINIOTHREAD = 0x00000001;

    internal static readonly uint WT_EXECUTEINPERSISTENTTHREAD = 0x00000080;
    internal static readonly uint WT_EXECUTEINWAITTHREAD = 0x00000004;
    internal static readonly uint WT_EXECUTELONGFUNCTION = 0x00000010;
    internal static readonly uint WT_EXECUTEONLYONCE = 0x00000008;
    internal static readonly uint WT_TRANSFER_IMPERSONATION = 0x00000100;
  }
}
