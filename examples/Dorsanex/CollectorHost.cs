using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using JetBrains.Etw.ControllerApi;
using JetBrains.Lifetimes;

namespace Dorsanex.Example
{
  /// <summary>
  /// The elevated collector host's part, played on this machine: it serves the collector's pipe in the
  /// byte protocol the analysis speaks, and starts a session for each request. There is no ETW here, so
  /// its sessions stream nothing themselves: the run's events are written by the example, and no child
  /// process of a run is followed.
  /// </summary>
  public sealed class CollectorHost
  {
    private const byte Ok = 1;
    private const byte Fail = 2;
    private const uint ProtocolVersion = 1;

    private uint myLastSessionId;

    private CollectorHost(Lifetime lifetime)
    {
      PipeName = "dorsanex.collector." + Guid.NewGuid().ToString("N");
      var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1);
      lifetime.OnTermination(pipe.Dispose);
      new Thread(() => Serve(pipe)) {IsBackground = true, Name = nameof(CollectorHost)}.Start();
    }

    public string PipeName { get; }

    /// <summary>
    /// Makes the analysis launch this host where it would launch the elevated one.
    /// </summary>
    public static void Install() => ProcessElevatorApi.LocalHost = lifetime => new CollectorHost(lifetime).PipeName;

    private void Serve(NamedPipeServerStream pipe)
    {
      try
      {
        pipe.WaitForConnection();
        var reader = new BinaryReader(pipe);
        var writer = new BinaryWriter(pipe);
        if (reader.ReadUInt32() != ProtocolVersion)
        {
          writer.Write(Fail);
          return;
        }

        writer.Write(Ok);
        writer.Flush();
        while (true)
        {
          switch (reader.ReadByte())
          {
            case 3: // start collecting a CLR process: pid, handle owner's pid, handle, rundown
              reader.ReadUInt32();
              reader.ReadUInt32();
              reader.ReadUInt32();
              reader.ReadByte();
              StartSession(writer);
              break;
            case 4: // start collecting process starts and stops: handle owner's pid, handle
              reader.ReadUInt32();
              reader.ReadUInt32();
              StartSession(writer);
              break;
            case 5: // stop collecting: session id
              reader.ReadUInt32();
              writer.Write(Ok);
              break;
            case 6: // stop
              return;
            default:
              writer.Write(Fail);
              break;
          }

          writer.Flush();
        }
      }
      catch (Exception e) when (e is IOException || e is ObjectDisposedException)
      {
        // The analysis went away.
      }
    }

    private void StartSession(BinaryWriter writer)
    {
      writer.Write(Ok);
      writer.Write(++myLastSessionId);
    }
  }
}
