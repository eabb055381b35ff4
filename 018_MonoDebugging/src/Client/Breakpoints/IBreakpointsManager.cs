/*
 * Describes how the front end adds breakpoints by file, line and column, and catchpoints by
 * exception name, each tied to a Lifetime, and how it removes them, clears them or deactivates
 * them all.
 */
using System;
using System.Collections.Generic;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Client.Breakpoints
{
  /// <summary>
  /// The session's breakpoints and catchpoints, as the front end adds and removes them.
  /// </summary>
  public interface IBreakpointsManager
  {
    [NotNull, ItemNotNull]
    ICollection<BreakEvent> BreakEvents { get; }

    /// <summary>
    /// Both callbacks may be null. The status handler receives the breakpoint, its status and a
    /// string.
    /// </summary>
    void AddBreakpoint(Lifetime lifetime, [NotNull] IUserDebugPath fileName, int line, int column, bool isSolutionFile, bool isMultiMethodBreakpoint,
      [CanBeNull] Action<Breakpoint> beforeInsert, [CanBeNull] Action<Breakpoint, BreakEventStatus, string> statusChangedHandler);

    void AddCatchpoint(Lifetime lifetime, [NotNull] string exceptionName, bool includeSubclasses, bool justMyCode,
      [CanBeNull] Action<Catchpoint> beforeInsert, [CanBeNull] Action<Catchpoint, BreakEventStatus, string> statusChangedHandler);

    /// <summary>
    /// Returns a bool telling whether the removal took place.
    /// </summary>
    bool Remove([NotNull] BreakEvent breakEvent);

    void Clear();

    void DeactivateBreakEvents();
  }
}
