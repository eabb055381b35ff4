/*
 * Stores edit-and-continue deltas per module version id and applies any not yet applied to each
 * loaded module with that id. ApplyDeltaIfNeeded stores the delta, applies pending deltas module
 * by module, then refreshes each thread's top frame. If the process was stopped, it is resumed for
 * the frame refresh and stopped again afterwards. EnabledEncPauseMode ties a stopped edit mode to
 * a lifetime, and the delta map is locked on itself whenever it is read or written.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.EnC;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Lifetimes;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;
using Mono.Debugging.Win32.CorAppDomainsInfo;

namespace Mono.Debugging.Win32.Enc
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class EncDeltaApplier
  {
    private readonly ILogger myLogger;
    private readonly CorDebuggerSession mySession;
    private readonly Lifetime myLifetime;
    /// <summary>
    /// Deltas are kept in the order added per module id, and a module's CurrentVersion is used as
    /// the index of the first one still to apply.
    /// </summary>
    private readonly OneToListMap<Guid, EnCDelta> myDeltas;
    public bool EncModeEnabled { get; private set; }

    public EncDeltaApplier(Lifetime lifetime, ILogger logger, CorDebuggerSession session)
    {
      myLifetime = lifetime;
      myLogger = logger;
      mySession = session;
      myDeltas = new OneToListMap<Guid, EnCDelta>();
    }

    public uint AddDelta(EnCDelta delta)
    {
      lock (myDeltas)
      {
        myDeltas.Add(delta.Mvid, delta);
        return (uint) myDeltas.Count;
      }
    }


    public bool ApplyDeltaIfNeeded(EnCDelta delta, out string? message)
    {
      // Taken before any work: when the process is not running, it is resumed around the frame
      // refresh below and stopped again at the end.
      var shouldContinue = !mySession.IsRunning;
      AddDelta(delta);
      message = null;
      foreach (var moduleInfo in mySession.AppDomainsManager.GetModulesForMvid(delta.Mvid))
      {
        var corModuleInfo = mySession.AppDomainsManager.TryGetModuleInfo(moduleInfo.Module);
        if (corModuleInfo != null)
        {
          try
          {
            // A failing module does not stop the loop, so other modules with the same id still get
            // the delta. A thrown exception is logged with the module name and app domain id.
            if (!ApplyDeltasIfNeeded(corModuleInfo, out var moduleMessage) && message == null)
              message = moduleMessage;
          }
          catch (Exception e)
          {
            var appDomainId = moduleInfo.Module.GetAssembly().GetAppDomain().GetID();
            myLogger.Error(e, "Failed to apply enc delta for module: " + moduleInfo.Module.GetName() + ":" + appDomainId);
          }
        }
      }

      if (shouldContinue)
        mySession.CorProcess!.ContinueAllThreadsWithTimeStamp(mySession, null, false);

      try
      {
        var corProcess = mySession.CorProcess!;
        // ToArray snapshots the threads, and each thread's failure is logged on its own so the
        // remaining threads are still refreshed.
        foreach (var corThread in corProcess.GetThreads().ToArray())
        {
          try
          {
            corThread.UpdateTopFrameIfChanged(mySession);
          }
          catch (Exception e)
          {
            myLogger.Error(e, "Failed to UpdateTopFrame");
          }
        }
      }
      catch (Exception e)
      {
        myLogger.Error(e, "Failed to GetThreads");
      }

      if (shouldContinue)
        mySession.CorProcess!.Stop(0).AssertSucceeded("CorProcess.Stop(0)");

      // The message comes from the first module that failed, so a later success does not hide it.
      return message == null;
    }

    public bool EnabledEncPauseMode(Lifetime lifetime)
    {
      // If the lifetime is alive, the stop action runs now and the resume action runs when the
      // lifetime terminates; Succeed reports whether the bracket was entered.
      return lifetime.TryBracket(
        () =>
        {
          EncModeEnabled = true;
          mySession.CorProcess!.Stop(0).AssertSucceeded("CorProcess.Stop(0)");
        },
        () =>
        {
          EncModeEnabled = false;
          mySession.CorProcess!.ContinueAllThreadsWithTimeStamp(mySession, null, false);
        }
      ).Succeed;
    }


    public bool ApplyDeltasIfNeeded(CorModuleInfo moduleInfo, out string? message)
    {
      var deltas = GetDeltas(moduleInfo);
      message = null;
      try
      {
        // CurrentVersion is read once when the loop starts. With 3 stored deltas and version 1,
        // only deltas[1] and deltas[2] are applied. An exception ends the loop, so later deltas
        // stay unapplied.
        for (var i = moduleInfo.CurrentVersion; i < deltas.Count; i++)
        {
          moduleInfo.ApplyEncDelta(deltas[(int) i]);
        }
      }
      catch (Exception e)
      {
        message = "Could not apply changes for module: " + moduleInfo.NameWithAppDomainId;
        myLogger.Error(e, "Failed to apply changes for module: " + moduleInfo.NameWithAppDomainId);
      }

      return message == null;
    }

    private IList<EnCDelta> GetDeltas(CorModuleInfo moduleInfo)
    {
      // The list is copied under the lock, so the apply loop walks a snapshot while new deltas may
      // be added.
      lock (myDeltas)
        return myDeltas.GetValuesSafe(moduleInfo.Mvid).ToList();
    }
  }
}
