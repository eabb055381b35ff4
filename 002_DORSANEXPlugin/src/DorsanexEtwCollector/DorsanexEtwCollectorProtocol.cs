/*
 * Runs a byte-level request/response protocol over a pipe, using a BinaryReader and BinaryWriter
 * pair. The controller calls Handshake first, which sends the protocol version and expects an Ok
 * byte back. Each command then writes a one-byte code followed by its uint arguments and reads a
 * one-byte answer. The two start commands also read back a uint session id. Any answer other than
 * Ok raises ApplicationException. Stop writes its code without reading an answer.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.DorsanexEtwCollector
{
  public class DorsanexEtwCollectorProtocol
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<DorsanexEtwCollectorProtocol>();

    public DorsanexEtwCollectorProtocol([NotNull] BinaryReader pipeStreamReader, [NotNull] BinaryWriter pipeStreamWriter)
    {
      // A null reader or writer is rejected at construction, so later reads and writes need no
      // null checks.
      myPipeStreamReader = pipeStreamReader ?? throw new ArgumentNullException("pipeStreamReader");
      myPipeStreamWriter = pipeStreamWriter ?? throw new ArgumentNullException("pipeStreamWriter");
    }

    public void Handshake()
    {
      ourLogger.Verbose("Write protocol version: {0}", ProtocolVersion);
      // BinaryWriter sends the uint version as four little-endian bytes.
      myPipeStreamWriter.Write(ProtocolVersion);
      if (ReadAnswer() != Answer.Ok)
        throw new ApplicationException("Incorrect protocol version");
    }

    public uint StartCollectingClr(uint pid, uint handleOwnerPid, uint streamingFileHandle, bool withRundown)
    {
      ourLogger.Verbose("Write start collecting clr: pid:{0} handle owner pid: {1}", pid, handleOwnerPid);
      WriteCommand(Commands.StartCollectingClr);
      myPipeStreamWriter.Write(pid);
      myPipeStreamWriter.Write(handleOwnerPid);
      myPipeStreamWriter.Write(streamingFileHandle);
      // The rundown flag goes out as a single byte: 1 for true, 0 for false.
      myPipeStreamWriter.Write((byte)(withRundown ? 1 : 0));
      if (ReadAnswer() != Answer.Ok)
        throw new ApplicationException("Can't start collecting");
      // The session id is read only after an Ok answer; a Fail answer throws before this line
      // runs.
      var sessionId = myPipeStreamReader.ReadUInt32();
      ourLogger.Verbose("Collecting started, session id:{0}", sessionId);
      return sessionId;
    }

    public uint StartCollectingProcesses(uint handleOwnerPid, uint streamingFileHandle)
    {
      ourLogger.Verbose("Write start collecting processes: handle owner pid: {0}", handleOwnerPid);
      WriteCommand(Commands.StartCollectingProcesses);
      myPipeStreamWriter.Write(handleOwnerPid);
      myPipeStreamWriter.Write(streamingFileHandle);
      if (ReadAnswer() != Answer.Ok)
        throw new ApplicationException("Can't start collecting");
      // The same Ok-then-read order applies here, and the returned id is the one later passed to
      // StopCollecting.
      var sessionId = myPipeStreamReader.ReadUInt32();
      ourLogger.Verbose("Collecting started, session id:{0}", sessionId);
      return sessionId;
    }

    public void StopCollecting(uint sessionId)
    {
      ourLogger.Verbose("Write stop collecting sessionId:{0}", sessionId);
      WriteCommand(Commands.StopCollecting);
      myPipeStreamWriter.Write(sessionId);
      if (ReadAnswer() != Answer.Ok)
        throw new ApplicationException("Can't stop collecting");
    }

    /// <summary>
    /// This is the only command that reads no answer, so it finishes as soon as the byte is
    /// written.
    /// </summary>
    public void Stop()
    {
      ourLogger.Verbose("Write stop");
      WriteCommand(Commands.Stop);
    }

    private void WriteCommand(Commands command)
    {
      myPipeStreamWriter.Write((byte) command);
    }

    private Answer ReadAnswer()
    {
      // The raw byte is cast without a range check. An unexpected value such as 0x7 still becomes
      // an Answer and fails the Ok comparison in callers.
      var answer = (Answer) myPipeStreamReader.ReadByte();
      ourLogger.Verbose("Read answer: {0}", answer);
      return answer;
    }

    // ReSharper disable InconsistentNaming
    private enum Answer
    {
      Ok = 0x1,
      Fail = 0x2
    }

    /// <summary>
    /// The command codes 3 to 6 share no values with the answer codes 1 and 2.
    /// </summary>
    private enum Commands
    {
      StartCollectingClr = 0x3,
      StartCollectingProcesses = 0x4,
      StopCollecting = 0x5,
      Stop = 0x6
    }
    // ReSharper restore InconsistentNaming

    private readonly BinaryReader myPipeStreamReader;
    private readonly BinaryWriter myPipeStreamWriter;

    /// <summary>
    /// Handshake sends this value, and the host must reply Ok to it before any command is accepted.
    /// </summary>
    private const uint ProtocolVersion = 0x1;
  }
}
