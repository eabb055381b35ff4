/*
 * Checks the byte framing of DorsanexEtwCollectorProtocol. The collector's answers are scripted in
 * one memory stream, and the commands the protocol writes are read back from another. An answer is
 * a status byte, and a successful start is followed by its uint session id. One test traces a
 * whole exchange through the handshake, two starts, a stop and the final stop; the other shows a
 * failed status throwing before any session id is read.
 */
using System;
using System.IO;
using DORSANEX.Plugin.DorsanexEtwCollector;
using Xunit;

namespace DORSANEX.Plugin.Tests
{
  public class CollectorProtocolTests
  {
    private const byte Ok = 1;
    private const byte Fail = 2;

    [Fact]
    public void CommandsAndAnswersAreFramedAsTheHostReadsAndWritesThem()
    {
      var answers = new MemoryStream();
      var host = new BinaryWriter(answers);
      host.Write(Ok);
      host.Write(Ok);
      host.Write(7u);
      host.Write(Ok);
      host.Write(8u);
      host.Write(Ok);
      // Rewind so the protocol reads the scripted answers from the first byte.
      answers.Position = 0;
      var commands = new MemoryStream();
      var protocol = new DorsanexEtwCollectorProtocol(new BinaryReader(answers), new BinaryWriter(commands));

      protocol.Handshake();
      Assert.Equal(7u, protocol.StartCollectingClr(100, 200, 300, true));
      Assert.Equal(8u, protocol.StartCollectingProcesses(200, 400));
      protocol.StopCollecting(7);
      protocol.Stop();

      var sent = new BinaryReader(new MemoryStream(commands.ToArray()));
      // The handshake sends one uint, 1, with no command byte before it.
      Assert.Equal(1u, sent.ReadUInt32());
      Assert.Equal((3, 100u, 200u, 300u, (byte) 1), (sent.ReadByte(), sent.ReadUInt32(), sent.ReadUInt32(), sent.ReadUInt32(), sent.ReadByte()));
      Assert.Equal((4, 200u, 400u), (sent.ReadByte(), sent.ReadUInt32(), sent.ReadUInt32()));
      Assert.Equal((5, 7u), (sent.ReadByte(), sent.ReadUInt32()));
      Assert.Equal(6, sent.ReadByte());
      Assert.Equal(sent.BaseStream.Length, sent.BaseStream.Position);
    }

    [Fact]
    public void FailAnswerThrowsAndNoSessionIdIsRead()
    {
      var answers = new MemoryStream(new[] {Fail, Fail, (byte) 7});
      var protocol = new DorsanexEtwCollectorProtocol(new BinaryReader(answers), new BinaryWriter(new MemoryStream()));

      Assert.Throws<ApplicationException>(() => protocol.Handshake());
      Assert.Throws<ApplicationException>(() => protocol.StartCollectingClr(1, 2, 3, false));
      // Only the two status bytes were read, so the 7 after the second Fail stays unread.
      Assert.Equal(2, answers.Position);
    }
  }
}
