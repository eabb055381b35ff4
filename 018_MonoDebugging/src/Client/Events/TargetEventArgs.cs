/*
 * Carries the data of session events. For the debuggee this is the event kind with its process,
 * thread, break event, backtrace, stop state and exit code. The other types carry a busy state
 * with an optional description, a notification message with its type and subject, and a loaded or
 * unloaded module's assembly name, location, app domain name and MVID. For target events only the
 * kind is fixed at construction; the other members are set afterwards and may stay null.
 */
using System;
using JetBrains.Annotations;
using Mono.Debugging.Client.Threads;

namespace Mono.Debugging.Client.Events
{
  /// <summary>
  /// DebuggerSession.OnTargetEvent maps every member to its own event, except StepFinished, which
  /// shares TargetStopped.
  /// </summary>
  public enum TargetEventType
  {
    TargetReady,
    TargetStopped,
    TargetInterrupted,
    TargetHitBreakpoint,
    TargetSignaled,
    TargetExited,
    ExceptionThrown,
    UnhandledException,
    ThreadStarted,
    ThreadStopped,
    StepFinished,
  }

  /// <summary>
  /// What happened to the debuggee: the kind of event, in which process and thread, and at which break event.
  /// </summary>
  public class TargetEventArgs : EventArgs
  {
    public TargetEventArgs(TargetEventType type)
    {
      Type = type;
    }

    public TargetEventType Type { get; }
    [CanBeNull] public ProcessInfo Process { get; set; }
    [CanBeNull] public IThread Thread { get; set; }
    [CanBeNull] public BreakEvent BreakEvent { get; set; }
    [CanBeNull] public Backtrace Backtrace { get; set; }

    /// <summary>True when the debuggee is stopped after this event.</summary>
    public bool IsStopEvent { get; set; }

    /// <summary>
    /// Stays 0 unless set.
    /// </summary>
    public int ExitCode { get; set; }
  }

  public class BusyStateEventArgs : EventArgs
  {
    public BusyStateEventArgs(bool isBusy, [CanBeNull] string description)
    {
      IsBusy = isBusy;
      Description = description;
    }

    public bool IsBusy { get; }
    [CanBeNull] public string Description { get; }
  }

  public class NotificationEventArgs : EventArgs
  {
    /// <summary>
    /// The module and notification values are fixed by their constructors and cannot change
    /// afterwards.
    /// </summary>
    public NotificationEventArgs([NotNull] string message, NotificationType type, NotificationSubject subject)
    {
      Message = message;
      Type = type;
      Subject = subject;
    }

    [NotNull] public string Message { get; }
    public NotificationType Type { get; }
    public NotificationSubject Subject { get; }
  }

  public class ModuleLoadedEventArgs : EventArgs
  {
    public ModuleLoadedEventArgs([NotNull] System.Reflection.AssemblyName assemblyName, [CanBeNull] string location, [CanBeNull] string appDomainName, Guid mvid)
    {
      AssemblyName = assemblyName;
      Location = location;
      AppDomainName = appDomainName;
      Mvid = mvid;
    }

    [NotNull] public System.Reflection.AssemblyName AssemblyName { get; }
    [CanBeNull] public string Location { get; }
    [CanBeNull] public string AppDomainName { get; }
    public Guid Mvid { get; }
  }
}
