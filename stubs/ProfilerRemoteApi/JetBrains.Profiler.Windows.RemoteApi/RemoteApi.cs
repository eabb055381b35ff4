// Stand-in for the profiler's remote-profiling API (JetBrains.Profiler.Windows.RemoteApi): a listener that profiled
// processes' cores connect to, the callbacks it makes for each connection, and the commands a measuring core takes.
// Plain: the listener only holds a loopback port; no core connects without the native profiler.
using System;
using System.Net;
using System.Net.Sockets;

namespace JetBrains.Profiler.Windows.RemoteApi
{
  public enum RemoteProfileMode
  {
    Invasive,
  }

  public enum CoreRemoteProfileState
  {
    Initializing,
    Ready,
    Unsupported,
    Terminating,
  }

  public enum MeasureStopMode
  {
    Save,
    Drop,
    Continue,
  }

  public class RuntimeInfo
  {
    public string Type { get; set; }
    public Version Version { get; set; }
  }

  /// <summary>What a connecting core tells about its process.</summary>
  public class RemoteConnectionInfo
  {
    public uint ProcessId { get; set; }
    public string Architecture { get; set; }
    public Guid CoreGuid { get; set; }
    public string CommandLine { get; set; }
    public bool IsFirstProcess { get; set; }
    public string ProfileInfo { get; set; }
    public RuntimeInfo Runtime { get; set; } = new RuntimeInfo();
  }

  public interface IAcceptParameters
  {
    RemoteConnectionInfo ConnectionInfo { get; }
  }

  public interface IMeasureAcceptParameters : IAcceptParameters
  {
    /// <summary>The core starts measuring into the group as soon as it is ready.</summary>
    void SetStartImmediately(string groupName);
  }

  public interface ICoreRemoteProfile
  {
    RemoteConnectionInfo ConnectionInfo { get; }
  }

  public interface IMeasureCoreRemoteProfile : ICoreRemoteProfile
  {
    void Start(string groupName);
    void Stop(MeasureStopMode mode);
  }

  public class AlertArgs
  {
    public AlertArgs(Exception exception)
    {
    }
  }

  public interface IRemoteProfileCallbacks
  {
    bool Accept(IAcceptParameters parameters);
    void StateChanged(CoreRemoteProfileState state, ICoreRemoteProfile profile);
    void Alert(AlertArgs alertArgs, ICoreRemoteProfile affectedCoreProfile);
  }

  public interface IRemoteProfile
  {
    EndPoint EndPoint { get; }
    void Close();
  }

  public static class RemoteProfileFactory
  {
    public static IRemoteProfile Create(RemoteProfileMode mode, IRemoteProfileCallbacks callbacks) => new LoopbackRemoteProfile();

    private sealed class LoopbackRemoteProfile : IRemoteProfile
    {
      private readonly TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);

      public LoopbackRemoteProfile()
      {
        myListener.Start();
      }

      public EndPoint EndPoint => myListener.LocalEndpoint;

      public void Close() => myListener.Stop();
    }
  }
}
