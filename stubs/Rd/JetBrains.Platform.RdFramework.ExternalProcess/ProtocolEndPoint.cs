// Stand-in for the IDE host's helper-process side (JetBrains.Platform.RdFramework.ExternalProcess.ProtocolEndPoint):
// the base of a helper program's endpoint. Start connects the protocol to the IDE, which listens on this machine's
// loopback at the port given as the id, builds the model and runs the dispatcher until the endpoint terminates,
// the lifetime ends or the parent process named by the environment variable exits. A MarshalByRefObject, so the
// program can start it in an AppDomain of its own. (Built into JetBrains.Rd only, with the new protocol names.)
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Util;

namespace JetBrains.Platform.RdFramework.ExternalProcess
{
  public abstract class ProtocolEndPoint<TModel, TDispatcher> : MarshalByRefObject where TDispatcher : IScheduler
  {
    private readonly string myParentProcessPidVariable;
    private readonly LifetimeDefinition myLifetimeDefinition = new LifetimeDefinition();

    protected ProtocolEndPoint(string parentProcessPidVariable)
    {
      myParentProcessPidVariable = parentProcessPidVariable;
      Logger = JetBrains.Util.Logger.GetLogger(GetType());
    }

    protected ILogger Logger { get; }

    protected abstract string ProtocolName { get; }

    /// <summary>Sets up the log file at the path (empty: no log file).</summary>
    protected abstract void InitLogger(Lifetime lifetime, string path);

    protected abstract TDispatcher InitDispatcher(Lifetime lifetime, ILogger logger);

    protected abstract TModel InitModel(Lifetime lifetime, Protocol protocol);

    /// <summary>Called on the dispatcher once it runs.</summary>
    protected abstract void OnDispatcherStarted(Lifetime lifetime, TModel protocolModel);

    /// <summary>Runs the dispatcher; returns when the lifetime ends.</summary>
    protected abstract void Run(Lifetime lifetime, TDispatcher dispatcher);

    /// <summary>The id is the port the IDE listens on; the run source is where the helper logs.</summary>
    public void Start(string id, string runSource)
    {
      var lifetime = myLifetimeDefinition.Lifetime;
      try
      {
        InitLogger(lifetime, runSource);
        var port = int.Parse(id);
        var dispatcher = InitDispatcher(lifetime, Logger);
        var wire = new Rd.Impl.SocketWire.Client(lifetime, dispatcher, port, ProtocolName);
        var protocol = new Protocol(ProtocolName, new Serializers(), new Identities(IdKind.Client), dispatcher, wire, lifetime);
        var model = InitModel(lifetime, protocol);
        WatchParentProcess();
        dispatcher.Queue(() => OnDispatcherStarted(lifetime, model));
        Logger.Info("{0}: connecting to port {1}", ProtocolName, port);
        Run(lifetime, dispatcher);
      }
      finally
      {
        myLifetimeDefinition.Terminate();
      }
    }

    /// <summary>Ends the run.</summary>
    protected void Terminate()
    {
      Logger.Info("{0}: terminating", ProtocolName);
      myLifetimeDefinition.Terminate();
    }

    private void WatchParentProcess()
    {
      if (!int.TryParse(Environment.GetEnvironmentVariable(myParentProcessPidVariable), out var pid))
        return;
      new Thread(() =>
      {
        try
        {
          Process.GetProcessById(pid).WaitForExit();
        }
        catch (ArgumentException)
        {
          // The parent has already exited.
        }
        Logger.Info("{0}: parent process {1} exited", ProtocolName, pid);
        Terminate();
      }) { IsBackground = true, Name = ProtocolName + " parent watch" }.Start();
    }

    /// <summary>Lives as long as the AppDomain that holds it.</summary>
    public override object InitializeLifetimeService() => null;
  }
}
