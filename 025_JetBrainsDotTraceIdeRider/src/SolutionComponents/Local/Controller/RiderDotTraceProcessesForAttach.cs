/*
 * Serves the frontend's attach workflow on Windows. It answers process-list requests with the
 * processes the local profiler host reports as attachable. It also turns an attach request for a
 * pid into a profile configuration and hands that to the session launcher. Both handlers share one
 * lazily created local host, so the host is built on the first request rather than at
 * construction. On any other platform the constructor returns before wiring the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.ProjectModel;
using JetBrains.Rd.Tasks;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller
{
  [SolutionComponent]
  public partial class RiderDotTraceProcessesForAttach
  {
    private readonly IProfileConfigurationManager myConfigurationManager;
    private readonly ILogger myLogger = Logger.GetLogger<RiderDotTraceProcessesForAttach>();

    public RiderDotTraceProcessesForAttach(Lifetime lifetime,
      RiderDotTraceHost host, IHostManager hostManager,
      RiderSessionLauncher sessionLauncher,
      IProfileConfigurationManager configurationManager)
    {
      // An early return leaves myConfigurationManager unassigned. It is read only by
      // BuildAttachConfiguration, which is reached only through the handlers registered below.
      if (PlatformUtil.RuntimePlatform != PlatformUtil.Platform.Windows)
        return;
      myConfigurationManager = configurationManager;
      // Lazy defers host creation until a request needs it. The host is bound to this component's
      // lifetime.
      var localHost = new Lazy<IHost>(() =>
        HostUtil.CreateHost(new LocalHostParameters(), lifetime, hostManager));
      host.RdHost.UpdateProcessesListRequest.Set((_, __) =>
      {
        var processes = GetActiveProcessesList(localHost.Value).ToList();
        return RdTask<List<RdProfilingCore>>.Successful(processes);
      });
      host.RdHost.AttachRequest.Advise(lifetime, request =>
      {
        myLogger.Info("AttachRequest: Value arrived " + request.Pid);
        var attachHost = localHost.Value;
        // The process list is queried again here rather than reusing the one sent earlier. If the
        // target process has exited meanwhile, the result is null and the request is dropped
        // without starting a session.
        var configuration = BuildAttachConfiguration(attachHost, request);
        if (configuration == null)
          return;
        sessionLauncher.StartNewSession(configuration, host);
      });
    }

    private ProfileConfiguration BuildAttachConfiguration(IHost localHost,
      DotTraceAttachRequest request)
    {
      var processes = GetActiveProcessesList(localHost);
      var processToAttach = processes.FirstOrDefault(p => p.Pid == request.Pid);
      if (processToAttach == null)
        return null;
      // Version holds the "Type/Version" text built in GetActiveProcessesList. Splitting on '/'
      // yields the runtime type and version parts that DecodeClrType receives.
      var split = processToAttach.Version.Split('/');
      DecodeClrType(split, out var clrProfilerTraceType, out var clrProfilerAttachTraceVersion);
      var attachArgument = new AttachArgument()
      {
         ProcessId = processToAttach.Pid,
         RuntimeType = clrProfilerTraceType,
         RuntimeVersion = clrProfilerAttachTraceVersion,
         DisplayName = processToAttach.ProcessName,
      };
      return myConfigurationManager.BuildProfileConfiguration(
          ConfigurationSource.ExplicitActionInvocation, null,
          IdeProfilingConfiguration.Create(attachArgument));
    }

    private IEnumerable<RdProfilingCore> GetActiveProcessesList(IHost host)
    {
      // A null host fails immediately, before the try block could turn the error into an empty
      // list.
      if (host == null) throw new ArgumentNullException(nameof(host));
      try
      {
        var processesToAttach = host.GetProcessesToAttach();
        // Each process is described by its first runtime only. Its type and version are packed
        // into one "Type/Version" string that BuildAttachConfiguration later splits back apart.
        return processesToAttach.SelectNotNull(p =>
          new RdProfilingCore(p.Name, p.CommandLine, p.ProcessId, "",
            p.Runtimes.First().Type + "/" + p.Runtimes.First().Version, p.UserInfo.Name)).ToList();
      }
      catch
      {
        // Any exception, including First() on a process with no runtimes, discards the whole list
        // and yields an empty one.
        return EmptyList<RdProfilingCore>.Instance;
      }
    }
  }
}
