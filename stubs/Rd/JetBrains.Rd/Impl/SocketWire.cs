// Stand-in for the maker's protocol library (the socket wire): one TCP connection on the loopback address; each
// frame is its length and the message. A client connects to a port (retrying until the server listens), a
// server listens on a port (0 picks a free one) and takes the first connection. Frames sent before the
// connection is made are kept and sent when it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public abstract class SocketWireBase : WireBase
  {
    private readonly object mySendLock = new object();
    private readonly List<byte[]> myUnsent = new List<byte[]>();
    private readonly Lifetime myLifetime;
    private Socket mySocket;

    protected SocketWireBase(Lifetime lifetime, string id)
    {
      myLifetime = lifetime;
      Id = id ?? GetType().Name;
      lifetime.OnTermination(Close);
    }

    public string Id { get; }

    protected void StartThread(Action body)
    {
      new Thread(() =>
      {
        try
        {
          body();
        }
        catch (Exception) when (!myLifetime.IsAlive)
        {
        }
      }) {IsBackground = true, Name = Id}.Start();
    }

    /// <summary>Takes the connected socket: sends what waited, then reads frames until the socket closes.</summary>
    protected void OnConnected(Socket socket)
    {
      socket.NoDelay = true;
      lock (mySendLock)
      {
        mySocket = socket;
        foreach (var frame in myUnsent)
          Write(socket, frame);
        myUnsent.Clear();
      }
      Connected.Value = true;
      try
      {
        var header = new byte[4];
        while (myLifetime.IsAlive)
        {
          if (!ReadExactly(socket, header)) break;
          var frame = new byte[BitConverter.ToInt32(header, 0)];
          if (!ReadExactly(socket, frame)) break;
          Receive(frame);
        }
      }
      catch (Exception) when (!myLifetime.IsAlive)
      {
      }
      catch (SocketException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      Connected.Value = false;
    }

    protected override void SendFrame(byte[] frame)
    {
      lock (mySendLock)
      {
        if (mySocket == null) myUnsent.Add(frame);
        else if (myLifetime.IsAlive) Write(mySocket, frame);
      }
    }

    private static void Write(Socket socket, byte[] frame)
    {
      var data = new byte[frame.Length + 4];
      BitConverter.GetBytes(frame.Length).CopyTo(data, 0);
      frame.CopyTo(data, 4);
      var sent = 0;
      while (sent < data.Length)
        sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
    }

    private static bool ReadExactly(Socket socket, byte[] buffer)
    {
      var read = 0;
      while (read < buffer.Length)
      {
        var count = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
        if (count == 0) return false;
        read += count;
      }
      return true;
    }

    protected virtual void Close()
    {
      lock (mySendLock)
      {
        try
        {
          mySocket?.Close();
        }
        catch (Exception)
        {
        }
      }
    }
  }

  public abstract class SocketClientBase : SocketWireBase
  {
    protected SocketClientBase(Lifetime lifetime, int port, string id) : base(lifetime, id)
    {
      Port = port;
      StartThread(() =>
      {
        while (lifetime.IsAlive)
        {
          var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
          try
          {
            socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
          }
          catch (SocketException)
          {
            socket.Close();
            Thread.Sleep(100);
            continue;
          }
          OnConnected(socket);
          return;
        }
      });
    }

    public int Port { get; }
  }

  public abstract class SocketServerBase : SocketWireBase
  {
    private readonly TcpListener myListener;

    protected SocketServerBase(Lifetime lifetime, IPEndPoint endPoint, string id) : base(lifetime, id)
    {
      myListener = new TcpListener(endPoint ?? new IPEndPoint(IPAddress.Loopback, 0));
      myListener.Start();
      Port = ((IPEndPoint) myListener.LocalEndpoint).Port;
      StartThread(() =>
      {
        var socket = myListener.AcceptSocket();
        myListener.Stop();
        OnConnected(socket);
      });
    }

    public int Port { get; }

    protected override void Close()
    {
      myListener.Stop();
      base.Close();
    }
  }
}

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
{
  /// <summary>The older form: the wire is made for a protocol and takes its lifetime from the caller.</summary>
  public static class SocketWire
  {
    public class Client : SocketClientBase
    {
      public Client(Lifetime lifetime, IProtocol protocol, int port, string id, bool keepAlive = false) : base(lifetime, port, id)
      {
      }
    }

    public class Server : SocketServerBase
    {
      public Server(Lifetime lifetime, IProtocol protocol, int? port, string id) : base(lifetime, new IPEndPoint(IPAddress.Loopback, port ?? 0), id)
      {
      }
    }
  }
}
#else
namespace JetBrains.Rd.Impl.SocketWire
{
  /// <summary>Either socket wire, client or server, as a caller that picks one at run time holds it.</summary>
  public interface Base : IWire
  {
  }

  public class Client : SocketClientBase, Base
  {
    public Client(Lifetime lifetime, IScheduler scheduler, int port, string id = null) : base(lifetime, port, id)
    {
    }
  }

  public class Server : SocketServerBase, Base
  {
    public Server(Lifetime lifetime, IScheduler scheduler, IPEndPoint endPoint = null, string id = null) : base(lifetime, endPoint, id)
    {
    }
  }
}
#endif
