/*
 * Tracks user breakpoints and exception catchpoints for a debugging session and binds them to the
 * symbol documents of loaded modules. Each BreakEvent maps to a BreakEventInfo that holds its
 * status and the binding break events made by derived classes, and a second map leads from
 * debugger-side break events back to the user's BreakEvent. Adding an event registers it and, once
 * any app domain exists, inserts it at once; otherwise it waits for BindBreakEventsForModule on a
 * module load. Insertion resolves the file path (path-root translation, external sources,
 * heuristic nearest path), calls the abstract InsertBreakpoint or InsertCatchpoint, and
 * ProcessInsertionResultsForBreakEvent turns the results into a status. One recursive
 * reader-writer lock guards both maps, so methods that already hold it can call helpers that take
 * it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Debugger.Common.CallStacks;
using Debugger.Common.PathResolution;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using Mono.Debugging.Client.AppDomainsInfo;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Client.Breakpoints
{
	/// <summary>
	/// Should be created after attaching a debugger. Resolved opportunity break points and catch points.
	/// Resolved breakpoints will be inserted after the handling of a module loaded events.
	/// </summary>
	public abstract class BreakpointsManager<TAppDomain, TAssembly, TModule> : IBreakpointsManager
	{
		/// <summary>
		/// Recursion is needed because write-locked methods call GetBreakEventInfo, Remove and
		/// CreateBreakEventInfo, which take the same lock again on the same thread.
		/// </summary>
		private readonly ReaderWriterLockSlim myBreakEventsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		/// <summary>
		/// One entry per registered break event; the user's object is the key and the value holds
		/// its status and bindings.
		/// </summary>
		private readonly Dictionary<BreakEvent, BreakEventInfo<TModule>> myBreakEvents = new Dictionary<BreakEvent, BreakEventInfo<TModule>>();
		/// <summary>
		/// Reverse map from each debugger-side break event to the user break event it binds, used
		/// by TryGetBreakEvent; entries are added with bindings and dropped on Remove and
		/// UnbindBreakEventsForModule so both maps stay in step.
		/// </summary>
		private readonly Dictionary<IDebuggerBreakEvent, BreakEvent> myDebuggerBreakEvents = new Dictionary<IDebuggerBreakEvent, BreakEvent>();

		private readonly IAppDomainsManager<TAppDomain, TAssembly, TModule> myAppDomainsManager;
		private readonly IDebuggerSessionInternal mySession;
		[NotNull] private readonly HeuristicPathResolver myHeuristicPathResolver;

		protected BreakpointsManager(ILogger logger, [NotNull] IAppDomainsManager<TAppDomain, TAssembly, TModule> appDomainsManager,
			[NotNull] IDebuggerSessionInternal session, [NotNull] HeuristicPathResolver heuristicPathResolver)
		{
			Logger = logger;
			myAppDomainsManager = appDomainsManager;
			mySession = session;
			myHeuristicPathResolver = heuristicPathResolver;
		}

		public void AddBreakpoint(Lifetime lifetime, IUserDebugPath fileName, int line, int column, bool isSolutionFile,
			bool isMultiMethodBreakpoint, Action<Breakpoint> beforeInsert, Action<Breakpoint, BreakEventStatus, string> statusChangedHandler)
		{
			// Lines and columns are 1-based; zero or a negative value throws before anything is
			// registered.
			ValidateLineAndColumn(line, column);

			var breakpoint = new Breakpoint(lifetime, fileName, line, column, isSolutionFile, isMultiMethodBreakpoint);
			AddBreakpoint(lifetime, breakpoint, beforeInsert, statusChangedHandler);
		}

		private void AddBreakpoint([CanBeNull] Lifetime lifetime, [NotNull] Breakpoint breakpoint, [CanBeNull] Action<Breakpoint> beforeInsert,
			[CanBeNull] Action<Breakpoint, BreakEventStatus, string> statusChangedHandler)
		{
			// Registration and the first insertion share one write lock, so a module-load bind on
			// another thread never sees the event half set up.
			using (myBreakEventsLock.UsingWriteLock())
			{
				InitializeBreakEvent(lifetime, breakpoint, beforeInsert, statusChangedHandler);

				// With no app domain there is nothing to bind to; the event stays NotBound until
				// BindBreakEventsForModule inserts it.
				if (!IsStarted)
					return;

				InsertBreakpointAndProcessResults(breakpoint, InsertBreakpoint);
			}
		}

		public void AddRunToCursorBreakpoint(Lifetime lifetime, IUserDebugPath fileName, int line, int column)
		{
			// No callbacks are passed, so no status handler is attached; removal at lifetime end
			// still comes from InitializeBreakEvent.
			var runToCursorBreakPoint = new RunToCursorBreakpoint(lifetime, fileName, line, column);
			AddBreakpoint(lifetime, runToCursorBreakPoint, null, null);
		}

		public void AddCatchpoint(Lifetime lifetime, string exceptionName, bool includeSubclasses, bool justMyCode,
			Action<Catchpoint> beforeInsert, Action<Catchpoint, BreakEventStatus, string> statusChangedHandler)
		{
			var catchpoint = new Catchpoint(exceptionName, includeSubclasses, justMyCode, lifetime);
			using (myBreakEventsLock.UsingWriteLock())
			{
				InitializeBreakEvent(lifetime, catchpoint, beforeInsert, statusChangedHandler);

				if (!IsStarted)
					return;

				// Failures go to the debugger output and the session instead of being thrown, so
				// the catchpoint stays registered with its NotBound status.
				try
				{
					var results = InsertCatchpoint(catchpoint);
					ProcessInsertionResultsForBreakEvent(catchpoint, results);
				}
				catch (Exception e)
				{
					mySession.OnDebuggerOutput(false, "Could not set catchpoint for exception '" + catchpoint.ExceptionName + " '(" + e.Message + ")\n");
					mySession.HandleException(e);
				}
			}
		}

		/// <summary>
		/// Useful when some breakpoint has being attached
		/// </summary>
		protected virtual bool ProcessInsertionResultsForBreakEvent([NotNull] BreakEvent breakEvent, [NotNull] InsertionResult<TModule>[] results)
		{
			// Before start, an empty result set means nothing was attempted, so the status is left
			// as it is.
			if (results.IsEmpty() && !IsStarted)
				return false;

			// Only registered events can be processed; every add path calls InitializeBreakEvent
			// first.
			var info = GetBreakEventInfo(breakEvent);
			if (info == null)
				throw new ArgumentException($"Not found BreakEventInfo for BreakEvent: {breakEvent}");

			var boundBreakpoints = results.SelectNotNull(x => x.BindingBreakEvent).ToArray();
			if (!boundBreakpoints.IsEmpty())
			{
				foreach (var boundBreakpoint in boundBreakpoints)
				{
					// Only bindings that the info accepts are entered in the reverse map.
					if (info.AddBindingBreakEvent(boundBreakpoint))
					{
						var debuggerBreakEvent = boundBreakpoint.DebuggerBreakEvent;
						if (debuggerBreakEvent != null)
							myDebuggerBreakEvents.Add(debuggerBreakEvent, info.BreakEvent);
					}
				}

				// The status is judged from all bindings the info holds, not just this batch: if
				// two modules were bound earlier, the event stays Bound.
				var anyBound = !info.BindingBreakEvents.IsEmpty();
				if (anyBound)
					info.SetStatus(BreakEventStatus.Bound, null);
				else
					info.SetStatus(BreakEventStatus.NotBound, $"Could not insert breakpoint {breakEvent}");

				return anyBound;
			}

			// No new binding here, but an earlier one from another module keeps the event bound,
			// so one unsuccessful module doesn't demote it.
			if (!info.BindingBreakEvents.IsEmpty())
				return true;

			// Otherwise the first message explains the failure, for example the "not found among
			// the loaded symbol documents" text from InsertBreakpoint.
			var message = results.SelectNotNull(x => x.Message).FirstOrDefault();
			if (message != null)
			{
				info.SetStatus(BreakEventStatus.NotBound, message);
				return false;
			}

			// A result set with neither a binding nor a message throws.
			throw new ArgumentException("Invalid InsertionResult.");
		}

		private void InitializeBreakEvent<T>([CanBeNull] Lifetime lifetime, [NotNull] T breakEvent, [CanBeNull] Action<T> beforeInsert,
			[CanBeNull] Action<T, BreakEventStatus, string> statusChangedHandler)
			where T : BreakEvent
		{
			// beforeInsert runs before the info exists, so it can still change the event before
			// registration.
			beforeInsert?.Invoke(breakEvent);

			// Returns the existing info when the event is already registered, so a repeated add
			// doesn't create a second one.
			var breakEventInfo = CreateBreakEventInfo(lifetime, breakEvent, statusChangedHandler);
			// Every event starts NotBound with this message, which stands until an insertion sets
			// a new status.
			breakEventInfo.SetStatus(BreakEventStatus.NotBound, $"Not found associated module for breakpoint {breakEvent}");

			// The flag is ignored: every enable change, in either direction, sets NotBound with
			// "Disabled"; the earlier handler passes the flag on to the bindings.
			Action<bool> setDisabledStatus = _ => breakEventInfo.SetStatus(BreakEventStatus.NotBound, "Disabled");
			Action raiseDisabledHit = () => mySession.RaiseDisabledBreakpointHitEvent(breakEvent);

			breakEvent.EnableStatusChanged += breakEventInfo.SetForAllBindingBreakEvents;
			breakEvent.EnableStatusChanged += setDisabledStatus;
			breakEvent.HitWhenDisabled += raiseDisabledHit;

			// On lifetime end the handlers are detached and the event removed; the binding handler
			// goes last, after Remove sets Enabled to false, so the bindings can still hear that
			// change if it raises EnableStatusChanged.
			lifetime.AddAction(
				() =>
				{
					breakEvent.HitWhenDisabled -= raiseDisabledHit;
					breakEvent.EnableStatusChanged -= setDisabledStatus;
					Remove(breakEvent);
					breakEvent.EnableStatusChanged -= breakEventInfo.SetForAllBindingBreakEvents;
				});
		}

		public virtual bool Remove(BreakEvent breakEvent)
		{
			using (myBreakEventsLock.UsingWriteLock())
			{
				try
				{
					breakEvent.Enabled = false;
					var breakEventInfo = GetBreakEventInfo(breakEvent);
					// Null when the event was never registered; then only the dictionary removal
					// runs, which returns false.
					var debuggerBreakEvents = breakEventInfo?.BindingBreakEvents.SelectNotNull(x => x.DebuggerBreakEvent);
					if (debuggerBreakEvents != null)
					{
						foreach (var debuggerBreakEvent in debuggerBreakEvents)
							myDebuggerBreakEvents.Remove(debuggerBreakEvent);
					}

					// True only if the event was registered.
					return myBreakEvents.Remove(breakEvent);
				}
				catch (Exception e)
				{
					// Errors are reported to the session and output, and the method returns false
					// instead of throwing.
					mySession.HandleException(e);
					mySession.OnDebuggerOutput(false, e.Message);
					return false;
				}
			}
		}

		public virtual void RemoveBreakEvents<TBreakEvent>()
			where TBreakEvent : BreakEvent
		{
			// BreakEvents is a snapshot array, so Remove can change the dictionary while this loop
			// runs; with BreakEvent as the type argument every event is removed.
			var breakpoints = BreakEvents.Where(x => x is TBreakEvent);
			foreach (var breakpoint in breakpoints)
				Remove(breakpoint);
		}

		public BreakEventStatus GetStatus(BreakEvent breakEvent)
		{
			using (myBreakEventsLock.UsingReadLock())
			{
				// An unknown event throws instead of reporting a default status.
				if (myBreakEvents.TryGetValue(breakEvent, out var breakEventInfo))
					return breakEventInfo.Status;
			}

			throw new ArgumentException($"Unknow breakEvent {breakEvent}");
		}

		public void Clear()
		{
			// The write lock is held across the whole loop, so no other thread adds an event
			// between removals.
			using (myBreakEventsLock.UsingWriteLock())
				RemoveBreakEvents<BreakEvent>();
		}

		public void BindBreakEventsForModule(TModule module)
		{
			// A predicate that is always true, so every registered event is bound.
			BindBreakEventsForModule(module, JetFunc<BreakEvent>.True);
		}

		public void BindBreakEventsForModule(TModule module, Func<BreakEvent, bool> predicate)
		{
			using (myBreakEventsLock.UsingWriteLock())
			{
				var moduleInfo = myAppDomainsManager.TryGetModuleInfo(module);
				// A module the app-domain manager doesn't know is skipped without error.
				if (moduleInfo == null) return;

				// Copied to an array because insertion changes the infos while the events are
				// enumerated.
				var breakEvents = myBreakEvents.Keys.Where(predicate).ToArray();

				var catchpoints = breakEvents.OfType<Catchpoint>();
				// Catchpoints go in before breakpoints, and each is inserted only into this
				// module.
				InsertCatchpointsForModule(catchpoints, moduleInfo);

				var breakpoints = breakEvents.OfType<Breakpoint>();
				InsertBreakpointsForModule(breakpoints, moduleInfo);
			}
		}

		public void BindBreakEventsForPath(IUserDebugPath path)
		{
			using (myBreakEventsLock.UsingWriteLock())
			{
				// Uses exact path equality, unlike the Match call in
				// SourceLocationContainsBreakpoint, and re-inserts across all loaded modules.
				var breakpoints = myBreakEvents.Keys.OfType<Breakpoint>().Where(x => x.FileName.Equals(path));
				foreach (var breakpoint in breakpoints)
					InsertBreakpointAndProcessResults(breakpoint, InsertBreakpoint);
			}
		}

		/// <summary>Binds the module's break events again, after its code changed (an edit-and-continue delta).</summary>
		public void RebindBreakpointsForModule(TModule module)
		{
			// The two steps take the write lock separately, so another thread may run between
			// unbinding and binding.
			UnbindBreakEventsForModule(module);
			BindBreakEventsForModule(module);
		}

		public void UnbindBreakEventsForModule(TModule module)
		{
			using (myBreakEventsLock.UsingWriteLock())
			{
				foreach (var info in myBreakEvents.Values)
				{
					// The predicate removes the module's bindings and their reverse-map entries at
					// the same time.
					info.RemovaAllBindingBreakEventsAt(x =>
					{
						var result = x.ModuleEquals(module);
						if (result && x.DebuggerBreakEvent != null)
							myDebuggerBreakEvents.Remove(x.DebuggerBreakEvent);

						return result;
					});

					// Events that still have bindings in other modules keep their status.
					if (info.BindingBreakEvents.IsEmpty())
						info.SetStatus(BreakEventStatus.NotBound, "The associated modules were unloaded");
				}
			}
		}

		public void DeactivateBreakEvents()
		{
			// A read lock is enough because the dictionary isn't changed; a failure on one event
			// is logged and the rest are still disabled.
			using (myBreakEventsLock.UsingReadLock())
			{
				foreach (var breakEvent in myBreakEvents.Keys)
				{
					try
					{
						breakEvent.Enabled = false;
					}
					catch (Exception e)
					{
						Logger.Warn(e);
					}
				}
			}
		}

		public bool SourceLocationContainsBreakpoint(SourceLocation location)
		{
			// Column is ignored and only the line must be equal; a location without a symbol URL
			// never matches.
			return location.SymbolUrl != null && BreakEvents.OfType<Breakpoint>().Any(breakpoint => breakpoint.FileName.Match(location.SymbolUrl) && breakpoint.Line == location.Line);
		}

		/// <summary>
		/// Is was introduced due to the support of old high-order line breakpoints, was removed
		/// </summary>
		protected virtual IModuleResolveContextCookie CreateModuleResolveContext()
		{
			// The default cookie; derived classes may override it to handle breakpoints left
			// unresolved in a module.
			return new DummyModuleResolveContextCookie();
		}

		private void InsertBreakpointsForModule(IEnumerable<Breakpoint> breakpoints, IModuleInfo<TModule> moduleInfo)
		{
			// we can insert/attach/resolve not all breakpoints due to invalid binaries or high-ordered breakpoints
			using (var cookie = CreateModuleResolveContext())
			{
				foreach (var location in breakpoints)
				{
					var breakpoint = location;
					// The first path-root translation whose document exists in this module is
					// used; when none qualifies, the user's path is used as it is.
					var translatedPath = TranslateRealPath(breakpoint.FileName, fsp => GetSymbolDocument(fsp, moduleInfo) != null) ??
					                     breakpoint.FileName;
					var document = GetSymbolDocument(translatedPath, moduleInfo);
					// A non-solution file can come from the debug data provider, but only if its
					// MVID equals this module's, so a document from another build isn't bound
					// here.
					if (document == null && !breakpoint.IsSolutionFile && mySession.Options.EnableExternalSourceDebug)
					{
						var documentAndMvid = mySession.DebugDataProvider.GetDocumentAndMvid(translatedPath, mySession.Options.EnableExternalSourceDebug);
						if (documentAndMvid == null || moduleInfo.Mvid != documentAndMvid.Item2)
							continue;

						document = documentAndMvid.Item1;
					}

					if (document == null)
					{
						// The last resort is the heuristic nearest path, used only when the option
						// is on.
						if (!mySession.Options.EnableHeuristicPathResolve)
							continue;

						var convertedBreakpoint = TryGetHeuristicConvertBreakpoint(breakpoint);
						if (convertedBreakpoint == null)
							continue;

						document = GetSymbolDocument(convertedBreakpoint.FileName, moduleInfo);
						if (document == null)
							continue;
					}

					// The resolved document is fixed in the closure, so a heuristic retry inside
					// InsertBreakpointAndProcessResults reuses it with the same line and column.
					var anyInsert = InsertBreakpointAndProcessResults(breakpoint, bp => InsertBreakpoint(bp, document, moduleInfo));
					if (!anyInsert)
						cookie.AddUnresolvedBreakpoint(location, document);
				}
			}
		}

		/// <summary>
		/// The user's path, or its translation by the session's path roots, for which the condition holds; null when none does.
		/// </summary>
		[CanBeNull]
		private IUserDebugPath TranslateRealPath([NotNull] IUserDebugPath path, [NotNull] Func<IUserDebugPath, bool> condition)
		{
			// The condition gets user paths, so each translated file-system path is converted back
			// before testing.
			var translated = mySession.FilePathTranslator.TranslateRealPath(FileSystemPath.TryParse(path.Path),
				fsp => condition(mySession.PathResolutionManager.CreateUserPathFrom(fsp.FullPath)));
			return translated == null ? null : mySession.PathResolutionManager.CreateUserPathFrom(translated.FullPath);
		}

		// returns true if any breakpoint are inserted
		protected bool InsertBreakpointAndProcessResults(
			[NotNull] Breakpoint breakpoint,
			[NotNull] Func<Breakpoint, InsertionResult<TModule>[]> insertBreakpointFunc)
		{
			try
			{
				var result = insertBreakpointFunc(breakpoint);
				// The heuristic retry runs only when no result bound anything, and its results
				// replace the first ones only if at least one of them binds.
				if (mySession.Options.EnableHeuristicPathResolve && result.All(x => x.BindingBreakEvent == null))
				{
					var convertedBreakpoint = TryGetHeuristicConvertBreakpoint(breakpoint);
					if (convertedBreakpoint != null)
					{
						var resultWithHeuristicPath = insertBreakpointFunc(convertedBreakpoint);
						if (resultWithHeuristicPath.Any(x => x.BindingBreakEvent != null))
							result = resultWithHeuristicPath;
					}
				}

				// Results are always recorded against the user's breakpoint, even when they came
				// from the converted one.
				return ProcessInsertionResultsForBreakEvent(breakpoint, result);
			}
			catch (Exception e)
			{
				mySession.OnDebuggerOutput(false,
					$"Could not set breakpoint at location '{breakpoint.FileName} : {breakpoint.Line} ({e.Message})\n");
				mySession.HandleException(e);
				return false;
			}
		}

		private void InsertCatchpointsForModule(IEnumerable<Catchpoint> catchpoints, IModuleInfo<TModule> moduleInfo)
		{
			foreach (var catchpoint in catchpoints)
				InsertCatchPointAndProcessResult(catchpoint, () => InsertCatchpoint(catchpoint, moduleInfo));
		}

		private Breakpoint TryGetHeuristicConvertBreakpoint(Breakpoint breakpoint)
		{
			// GetNearestPath returns null when no candidate is found; the new breakpoint keeps
			// lifetime, line and column but is never multi-method.
			var newPath = myHeuristicPathResolver.GetNearestPath(breakpoint.FileName.Path);
			return newPath != null
				? new Breakpoint(breakpoint.Lifetime, mySession.PathResolutionManager.CreateUserPathFrom(newPath), breakpoint.Line, breakpoint.Column, breakpoint.IsSolutionFile, false)
				: null;
		}

		private void InsertCatchPointAndProcessResult(Catchpoint catchpoint, Func<InsertionResult<TModule>[]> insertCatchpoint)
		{
			try
			{
				var results = insertCatchpoint();
				ProcessInsertionResultsForBreakEvent(catchpoint, results);
			}
			catch (Exception e)
			{
				mySession.OnDebuggerOutput(false, "Could not set catchpoint for exception '" + catchpoint.ExceptionName + " '(" + e.Message + ")\n");
				mySession.HandleException(e);
			}
		}

		[NotNull]
		private InsertionResult<TModule>[] InsertBreakpoint([NotNull] Breakpoint breakpoint)
		{
			var results = new List<InsertionResult<TModule>>();
			// A translation counts only if some loaded module has a symbol document for it.
			var translatedPath = TranslateRealPath(breakpoint.FileName,
				fsp => !myAppDomainsManager.GetSymbolDocumentsWithModules(fsp).IsEmpty()) ?? breakpoint.FileName;
			var pairs = GetSymbolDocumentsWithModules(translatedPath).ToList();

			// External sources are tried only when no loaded module matched and the file is not a
			// solution file.
			if (pairs.IsEmpty() && mySession.Options.EnableExternalSourceDebug && !breakpoint.IsSolutionFile)
			{
				var pairsFromDebugDataProvider = GetSymbolDocumentsWithModulesFromHost(translatedPath);
				pairs.AddRange(pairsFromDebugDataProvider);
			}

			// With no document anywhere the result is a single message, which becomes the NotBound
			// text.
			if (pairs.IsEmpty())
			{
				var message = $"{translatedPath} is not found among the loaded symbol documents";
				var result = new InsertionResult<TModule>(message);
				return result.WrapInArray();
			}

			// One insertion per document-module pair, so a file compiled into two loaded modules
			// gets bindings in both.
			foreach (var documentModule in pairs)
			{
				var result = InsertBreakpoint(breakpoint, documentModule.Item1, documentModule.Item2);
				results.AddRange(result);
			}

			return results.ToArray();
		}

		[NotNull]
		private InsertionResult<TModule>[] InsertBreakpoint([NotNull] Breakpoint breakpoint, [NotNull] IManagedSymbolDocument document,
			[NotNull] IModuleInfo<TModule> moduleInfo)
		{
			var methodsAndSequencePoints = ManagedSymbolsUtil.ResolveBestMethodAndSequencePoints(document, breakpoint.Line, breakpoint.Column,
				breakpoint.IsMultiMethodBreakpoint);

			// An empty resolution gives one message result instead of an empty array, because
			// ProcessInsertionResultsForBreakEvent throws when there is neither a binding nor a
			// message.
			if (methodsAndSequencePoints.IsEmpty())
			{
				var result = new InsertionResult<TModule>("Unable to resolve method at position");
				return result.WrapInArray();
			}

			var results = new List<InsertionResult<TModule>>();
			foreach (var methodAndSequencePoints in methodsAndSequencePoints)
			{
				var method = methodAndSequencePoints.Item1;
				var sequencePoints = methodAndSequencePoints.Item2;

				LogBreakpointResolved(breakpoint, sequencePoints);

				// Each sequence point gets its own insertion from the derived class, so one
				// breakpoint can have several bindings.
				results.AddRange(
					sequencePoints.SelectMany(sequencePoint =>
					{
						return InsertBreakpoint(breakpoint, method, sequencePoint, moduleInfo);
					}));
			}

			return results.ToArray();
		}

		[NotNull]
		protected virtual IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>> GetSymbolDocumentsWithModules(
			[NotNull] IUserDebugPath fileName)
		{
			return myAppDomainsManager.GetSymbolDocumentsWithModules(fileName);
		}

		[CanBeNull]
		protected virtual IManagedSymbolDocument GetSymbolDocument([NotNull] IUserDebugPath fileName, IModuleInfo<TModule> moduleInfo)
		{
			// Null when the module has no symbol reader or the reader has no such document.
			return moduleInfo.Reader?.GetDocument(fileName);
		}

		[NotNull]
		private IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>> GetSymbolDocumentsWithModulesFromHost([NotNull] IUserDebugPath fileName)
		{
			var debugDocument = mySession.DebugDataProvider.GetDocumentAndMvid(fileName, mySession.Options.EnableExternalSourceDebug);
			if (debugDocument == null)
				return EmptyArray<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>>.Instance;

			// The host document is paired with every loaded module of that MVID; the same assembly
			// in two app domains gives two pairs.
			var localModulesThisDocument = myAppDomainsManager.GetModulesForMvid(debugDocument.Item2);
			return localModulesThisDocument.Select(moduleInfo => Tuple.Create(debugDocument.Item1, moduleInfo));
		}

		[NotNull]
		private BreakEventInfo<TModule> CreateBreakEventInfo<T>([CanBeNull] Lifetime lifetime, [NotNull] T breakEvent,
			[CanBeNull] Action<T, BreakEventStatus, string> statusChangedHandler = null)
			where T : BreakEvent
		{
			// A read-locked check first, then a re-check under the write lock, so two threads
			// never both create an info for the same event.
			var breakEventInfo = GetBreakEventInfo(breakEvent);
			if (breakEventInfo != null)
				return breakEventInfo;

			using (myBreakEventsLock.UsingWriteLock())
			{
				if (myBreakEvents.TryGetValue(breakEvent, out breakEventInfo))
					return breakEventInfo;

				breakEventInfo = new BreakEventInfo<TModule>(mySession, breakEvent);
				if (statusChangedHandler != null)
				{
					// The adapter forwards only events of type T, and the handler's lifetime also
					// removes the event.
					Action<BreakEvent, BreakEventStatus, string> onStatusChanged = (localBreakEvent, status, message) =>
					{
						if (localBreakEvent is T typedBreakEvent)
							statusChangedHandler(typedBreakEvent, status, message);
					};
					breakEventInfo.StatusChanged += onStatusChanged;

					lifetime.AddAction(() =>
					{
						breakEventInfo.StatusChanged -= onStatusChanged;
						Remove(breakEvent);
					});
				}
				myBreakEvents[breakEvent] = breakEventInfo;
				// Raised while the write lock is still held.
				BreakEventAdded?.Invoke(breakEvent);

				return breakEventInfo;
			}
		}

		[CanBeNull]
		public BreakEventInfo<TModule> GetBreakEventInfo([NotNull] BreakEvent breakEvent)
		{
			using (myBreakEventsLock.UsingReadLock())
				return myBreakEvents.TryGetValue(breakEvent, out var breakEventInfo) ? breakEventInfo : null;
		}

		public void EnableAllNonInternalBreakEvents()
		{
			// Collected under the lock and re-bound by path after the lock is released.
			Breakpoint[] nonBoundBreakpoints;
			using (myBreakEventsLock.UsingWriteLock())
			{
				var breakEventsInfo = GetNonInternalBreakEventsInfo();

				foreach (var breakEventInfo in breakEventsInfo)
				{
					try
					{
						// Old bindings are dropped before re-enabling, then the event is inserted
						// afresh across all modules.
						breakEventInfo.RemovaAllBindingBreakEvents();
						breakEventInfo.BreakEvent.Enable();

						switch (breakEventInfo.BreakEvent)
						{
							case Breakpoint breakpoint:
								{
									InsertBreakpointAndProcessResults(breakpoint, InsertBreakpoint);
									break;
								}
							case Catchpoint catchpoint:
							{
								InsertCatchPointAndProcessResult(catchpoint, () => InsertCatchpoint(catchpoint));
								break;
							}
						}
					}
					catch (Exception e)
					{
						mySession.HandleException(e);
					}
				}

				// Anything still not Bound after this pass is retried through its file path.
				nonBoundBreakpoints = GetAllNonBoundBreakpoints();
			}

			foreach (var bp in nonBoundBreakpoints)
				BindBreakEventsForPath(bp.FileName);
		}

		public void DisableAllNonInternalBreakEvents()
		{
			using (myBreakEventsLock.UsingReadLock())
			{
				var breakEventsInfo = GetNonInternalBreakEventsInfo();

				foreach (var breakEventInfo in breakEventsInfo)
				{
					try
					{
						breakEventInfo.BreakEvent.Disable();
						// Uses its own status so these breakpoints can be told apart from
						// user-disabled ones.
						breakEventInfo.SetStatus(BreakEventStatus.ExternalCodeDisabled, "Disabled, because external source debugging is disabled");
					}
					catch (Exception e)
					{
						mySession.HandleException(e);
					}
				}
			}
		}

		[CanBeNull]
		protected BreakEvent TryGetBreakEvent([NotNull] IDebuggerBreakEvent debuggerBreakEvent)
		{
			using (myBreakEventsLock.UsingReadLock())
				return myDebuggerBreakEvents.TryGetValue(debuggerBreakEvent, out var breakEvent) ? breakEvent : null;
		}

		/// <summary>
		/// Lazy iterator that yields non-solution breakpoints whose first binding is not internal;
		/// unbound breakpoints are never yielded, and callers enumerate it inside their lock.
		/// </summary>
		private IEnumerable<BreakEventInfo<TModule>> GetNonInternalBreakEventsInfo()
		{
			AssertLock();
			var breakpoints = BreakEvents.OfType<Breakpoint>().Where(x => !x.IsSolutionFile);
			foreach (var breakpoint in breakpoints)
			{
				var breakEventInfo = GetBreakEventInfo(breakpoint);
				if (breakEventInfo != null)
				{
					var bindingBreakEvents = breakEventInfo.BindingBreakEvents;
					if (!bindingBreakEvents.IsEmpty() && !bindingBreakEvents.First().IsInternalBreakevent)
						yield return breakEventInfo;
				}
			}
		}

		protected void AssertLock()
		{
		}

		private Breakpoint[] GetAllNonBoundBreakpoints()
		{
			using (myBreakEventsLock.UsingReadLock())
			{
				// Any status other than Bound counts, including ExternalCodeDisabled.
				return myBreakEvents.Values.Where(breakEventinfo => breakEventinfo.Status != BreakEventStatus.Bound)
					.SelectNotNull(x => x.BreakEvent as Breakpoint)
					.ToArray();
			}
		}

		private static void ValidateLineAndColumn(int line, int column)
		{
			if (line < 1) throw new ArgumentOutOfRangeException(nameof(line));
			if (column < 1) throw new ArgumentOutOfRangeException(nameof(column));
		}

		public ICollection<BreakEvent> BreakEvents
		{
			get
			{
				// A copied array, so callers can iterate it without holding the lock.
				using (myBreakEventsLock.UsingReadLock())
					return myBreakEvents.Keys.ToArray();
			}
		}

		/// <summary>
		/// Started means at least one app domain is known.
		/// </summary>
		protected bool IsStarted =>
			!myAppDomainsManager
				.GetAllAppDomains()
				.IsEmpty();

		/// <summary>
		/// Method will try insert breakpoint at given sequence point
		/// Should be called when inside myBreakEventsLock.EnterWriteLock()
		/// </summary>
		[NotNull]
		protected abstract InsertionResult<TModule>[] InsertBreakpoint([NotNull] Breakpoint breakpoint, [NotNull] IManagedSymbolMethod method,
			[NotNull] IManagedSequencePoint sequencePoint, [NotNull] IModuleInfo<TModule> moduleInfo);

		/// <summary>
		/// Inserts a catchpoint across all modules; used on add and on re-enable.
		/// </summary>
		protected abstract InsertionResult<TModule>[] InsertCatchpoint([NotNull] Catchpoint catchpoint);

		/// <summary>
		/// Inserts a catchpoint into one module; used while binding a loaded module.
		/// </summary>
		protected abstract InsertionResult<TModule>[] InsertCatchpoint([NotNull] Catchpoint catchpoint, [NotNull] IModuleInfo<TModule> moduleInfo);

		protected ILogger Logger { get; }

		protected void LogBreakpointResolved(Breakpoint bp, IEnumerable<IManagedSequencePoint> sp)
		{
			foreach (var item in sp)
				Logger.Trace($"Breakpoint {bp} is resolved to Sequence point {item}");
		}

		protected void LogBreakpointInserted(Breakpoint bp, IManagedSequencePoint sp)
		{
			Logger.Trace($"Breakpoint {bp} is inserted to Sequence point {sp}");
		}

		/// <summary>
		/// Raised by CreateBreakEventInfo only when a new info is registered.
		/// </summary>
		protected event Action<BreakEvent> BreakEventAdded;
	}
}
