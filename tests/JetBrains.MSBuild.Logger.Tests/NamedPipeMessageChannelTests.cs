/*
 * Tests the named-pipe message channel, whose frames are a uint magic, a uint body length and then
 * the body bytes. Read creates a reader, passes its pipe name to a writer callback, waits until
 * the writer has closed its end, and returns the bodies in the order they arrived. Each test
 * either writes raw frames, writes through the channel's own writer, or writes nothing at all.
 * TestLogger collects reported exceptions so that tests can assert on them.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JetBrains.MSBuild.Logger.Channels;
using JetBrains.MSBuild.Logger.Infra.Imitations;
using Xunit;

namespace JetBrains.MSBuild.Logger.Tests
{
  public class NamedPipeMessageChannelTests
  {
    /// <summary>
    /// The value the reader expects at the head of every frame.
    /// </summary>
    private const uint Magic = 573036119;

    [Fact]
    public void FramesWithAWrongMagicOrLengthAreRefused()
    {
      var frames = new List<byte[]>();
      // Of these three frames only the well-formed second one must arrive, and all the refusals
      // together must log exactly one FormatException.
      frames.Add(Frame(Magic + 1, 0, ""));
      frames.Add(Frame(Magic, 2, "ok"));
      frames.Add(Frame(Magic, 100, "cut"));
      var logger = new TestLogger();
      var received = Read(logger, name =>
      {
        // Disposing the client closes the pipe, and the reader sees that as the writer closing its
        // end, which ends Read's wait.
        using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
        {
          pipe.Connect();
          foreach (var frame in frames)
            pipe.Write(frame, 0, frame.Length);
        }
      }).Select(Encoding.UTF8.GetString);
      Assert.Equal(new[] {"ok"}, received);
      Assert.IsType<FormatException>(Assert.Single(logger.Errors));
    }

    [Fact]
    public void ItemsWrittenBeforeTheLifetimeEndsAllArrive()
    {
      var logger = new TestLogger();
      var received = Read(logger, name =>
      {
        var definition = Lifetimes.Define(EternalLifetime.Instance, "Writer");
        // The serializer callback fills the buffer and reports the byte count through cb: four
        // bytes per int.
        var writer = NamedPipeMessageChannel.Factory.CreateWriter(definition.Lifetime, name, (int item, ref byte[] buffer, out uint cb) =>
        {
          BitConverter.GetBytes(item).CopyTo(buffer, 0);
          cb = sizeof(int);
        }, logger);
        for (var i = 0; i < 1000; i++)
          writer.Write(i);
        // The lifetime ends right after 1000 writes are queued, and all of them must still arrive
        // in order, so termination has to deliver whatever was already written.
        definition.Terminate();
      }).Select(body => BitConverter.ToInt32(body, 0));
      Assert.Equal(Enumerable.Range(0, 1000), received);
      Assert.Empty(logger.Errors);
    }

    [Fact]
    public async Task AReaderThatNoWriterReachedStops()
    {
      var definition = Lifetimes.Define(EternalLifetime.Instance, "Reader");
      // No writer ever connects to this reader, and terminating its lifetime must still finish
      // within a minute instead of waiting for a connection forever.
      NamedPipeMessageChannel.Factory.CreateReader(definition.Lifetime, (buffer, offset, cb) => { }, new TestLogger());
      var termination = Task.Run(definition.Terminate);
      // WhenAny returns the termination task only if it completed before the one-minute delay.
      Assert.Same(termination, await Task.WhenAny(termination, Task.Delay(TimeSpan.FromMinutes(1))));
    }

    private static byte[] Frame(uint magic, uint length, string body)
    {
      // For example, Frame(Magic, 2, "ok") is 4 magic bytes, then 4 length bytes, then 2 body
      // bytes, 10 in all.
      return BitConverter.GetBytes(magic).Concat(BitConverter.GetBytes(length)).Concat(Encoding.UTF8.GetBytes(body)).ToArray();
    }

    /// <summary>
    /// Makes a reader channel, lets the writer write to it by name and returns the bodies read until
    /// the writer closed its end.
    /// </summary>
    private static List<byte[]> Read(TestLogger logger, Action<string> write)
    {
      var bodies = new List<byte[]>();
      var definition = Lifetimes.Define(EternalLifetime.Instance, "Reader");
      try
      {
        // The callback receives a buffer, an offset and a count; the slice is copied into a new
        // array so the stored body doesn't depend on the buffer's later contents.
        var reader = NamedPipeMessageChannel.Factory.CreateReader(definition.Lifetime, (buffer, offset, cb) => bodies.Add(buffer.Skip((int) offset).Take((int) cb).ToArray()), logger);
        write(reader.ChannelName);
        // Fails the test if the reader hasn't finished within a minute of the writer returning.
        Assert.True(reader.WaitAsync().Wait(TimeSpan.FromMinutes(1)));
      }
      finally
      {
        // Terminated in finally, so the reader's lifetime ends even when the wait assertion fails.
        definition.Terminate();
      }
      return bodies;
    }
  }

  internal class TestLogger : ILogger
  {
    internal readonly List<Exception> Errors = new List<Exception>();

    public void LogMessage(LoggingLevel level, string message)
    {
    }

    /// <summary>
    /// Adds under a lock so that concurrent Error calls can't corrupt the list; the text is
    /// ignored.
    /// </summary>
    public void Error(Exception ex, string text = null)
    {
      lock (Errors)
        Errors.Add(ex);
    }
  }
}
