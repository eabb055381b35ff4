/*
 * The base BreakpointsManager calls the Insert overrides here for each method, sequence point and
 * module to bind. Each one becomes a request of the wire client's virtual machine, wrapped in a
 * binding object. Failures come back as InsertionResult messages, not exceptions. The session
 * supplies the virtual machine, the type load filters and the catchpoint lifetime.
 */
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo;

namespace Mono.Debugging.Soft.Breakpoints
{
  /// <summary>
  /// Binds breakpoints as breakpoint requests at the IL offset of their sequence point in the methods of loaded
  /// modules, and catchpoints as exception requests for the exception type; a breakpoint's source file also raises type
  /// loads, so it binds when a type of the file is loaded.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftBreakpointsManager : BreakpointsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>
  {
    private readonly SoftDebuggerAppDomainsManager myAppDomainsManager;
    private readonly SoftDebuggerSession mySession;

    public SoftBreakpointsManager([NotNull] ILogger logger, [NotNull] SoftDebuggerAppDomainsManager appDomainsManager,
      [NotNull] SoftDebuggerSession session, [NotNull] HeuristicPathResolver heuristicPathResolver)
      : base(logger, appDomainsManager, session, heuristicPathResolver)
    {
      myAppDomainsManager = appDomainsManager;
      mySession = session;
      // Only breakpoints touch the filter, and the key is the short name of the breakpoint's file,
      // not its full path.
      BreakEventAdded += breakEvent =>
      {
        if (breakEvent is Breakpoint breakpoint)
          mySession.TypeLoadManager.UpdateTypeLoadFiltersForSourceFile(ShortName.Create(breakpoint.FileName.Path).Name);
      };
    }

    /// <summary>The break event whose runtime request raised an event; null for a request of no break event.</summary>
    [CanBeNull]
    public BreakEvent TryGetBreakEvent([CanBeNull] EventRequest request) =>
      request == null ? null : TryGetBreakEvent(new DebuggerBreakEvent<EventRequest>(request));

    protected override InsertionResult<ModuleMirror>[] InsertBreakpoint(Breakpoint breakpoint, IManagedSymbolMethod method,
      IManagedSequencePoint sequencePoint, IModuleInfo<ModuleMirror> moduleInfo)
    {
      var module = moduleInfo.Module;
      // The method is looked up by its metadata token in the module's assembly; a miss yields a
      // failed result naming the token as eight hex digits, such as 0x06000012.
      var methodMirror = module.Assembly.GetMethod(method.Token);
      if (methodMirror == null)
        return new InsertionResult<ModuleMirror>($"Method 0x{method.Token:X8} is not found in {module.Name}").WrapInArray();

      // The request uses the sequence point's IL offset. The binding records the same offset and
      // the method and module ids, lives as long as the breakpoint, and is told whether the module
      // info lacks a reader.
      var request = mySession.VirtualMachine.CreateBreakpointRequest(methodMirror, sequencePoint.Offset);
      var binding = new SoftDebuggerBindingBreakpointRequest(breakpoint.Lifetime, request, sequencePoint.Offset, methodMirror.Id, module.Id,
        mySession, moduleInfo.Reader == null);
      LogBreakpointInserted(breakpoint, sequencePoint);
      return new InsertionResult<ModuleMirror>(binding).WrapInArray();
    }

    /// <summary>
    /// Runs the per-module insert over a snapshot of all modules. Each module without the type adds
    /// a failure, so the "not loaded" result appears only when there are no modules at all: three
    /// modules with the type in one give two failures and one binding.
    /// </summary>
    protected override InsertionResult<ModuleMirror>[] InsertCatchpoint(Catchpoint catchpoint) =>
      myAppDomainsManager.GetAllModuleInfos().ToArray().SelectMany(x => InsertCatchpoint(catchpoint, x))
        .DefaultIfEmpty(new InsertionResult<ModuleMirror>($"Type {catchpoint.ExceptionName} is not loaded")).ToArray();

    protected override InsertionResult<ModuleMirror>[] InsertCatchpoint(Catchpoint catchpoint, IModuleInfo<ModuleMirror> moduleInfo)
    {
      var type = moduleInfo.Module.Assembly.GetType(catchpoint.ExceptionName, false);
      if (type == null)
        return new InsertionResult<ModuleMirror>($"Type {catchpoint.ExceptionName} is not in {moduleInfo.Module.Name}").WrapInArray();

      var request = mySession.VirtualMachine.CreateExceptionRequest(type, true, true);
      // Only protocol 2.25 and later accept IncludeSubclasses; older runtimes keep the request's
      // default.
      if (mySession.VirtualMachine.Version.AtLeast(2, 25))
        request.IncludeSubclasses = catchpoint.IncludeSubclasses;
      // The catchpoint binding lives as long as the session, whereas breakpoint bindings are tied
      // to their breakpoint.
      var binding = new SoftDebuggerBindingCatchpointRequest(mySession.Lifetime, request, type, mySession);
      return new InsertionResult<ModuleMirror>(binding).WrapInArray();
    }
  }
}
