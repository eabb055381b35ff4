/*
 * Thread helpers for the Win32 debugger session. They read a thread's debug state, resolve its
 * active IL frame and symbol method, remap the top frame to the newest edited version of its
 * function, and build a display name from the managed thread object's private fields.
 * UpdateTopFrameIfChanged is the stateful path. It subscribes to the session's
 * function-remap-complete event, resumes only the target thread and blocks until that event
 * arrives.
 */
using System;
using System.Threading;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using JetBrains.UI.Interop;
using JetBrains.Util.Interop;
using Mono.Debugging.Win32.Enc;
using Mono.Debugging.Utils;
using JetBrains.Diagnostics;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.Utils
{
	public static class ICorDebugThreadUtil
	{
		public static ILogger Log = JetBrains.Util.Logger.GetLogger(typeof(ICorDebugThreadUtil));
		
		public static CorDebugThreadState GetDebugState([NotNull] this ICorDebugThread thread)
		{
			HResultsEx.AssertSucceeded(thread.GetDebugState(out var state), "thread.GetDebugState(&state)");
			return state;
		}

		/// <summary>
		/// The throwing counterpart of TryGetActiveFrameInformation. A missing frame, a non-IL
		/// frame or a frame without a symbol method each become a NotSupportedException.
		/// </summary>
		public static (ICorDebugILFrame CorDebugILFrame, IManagedSymbolMethod SymbolMethod) GetActiveFrameInformation(this ICorDebugThread thread, CorDebuggerSession session)
		{
			var activeFrame = (Assertion.NotNull(thread, "thread != null")).GetActiveFrame();

			var activeIlFrame = activeFrame.QI<ICorDebugILFrame>() ?? throw new NotSupportedException("There is no active frame on the stack");
			if (activeIlFrame == null) throw new NotSupportedException("The active frame is not a managed function");
			
			var function = activeFrame.GetFunction();

			var symbolMethod = CorSymbolUtil.GetSymbolMethod(function, session);
			if (symbolMethod == null) throw new NotSupportedException("The active frame does not support moving of an instruction pointer");

			return (activeIlFrame, symbolMethod);
		}
		
		/// <summary>
		/// Both outs are nulled first. A false result can still leave activeIlFrame set when only
		/// the symbol method is missing.
		/// </summary>
		public static bool TryGetActiveFrameInformation([NotNull] this ICorDebugThread thread, [NotNull] CorDebuggerSession session, [CanBeNull] out ICorDebugILFrame activeIlFrame, [CanBeNull] out IManagedSymbolMethod met)
		{
			var activeFrame = (Assertion.NotNull(thread, "thread != null")).TryGetActiveFrame();
			
			activeIlFrame = null;
			met = null;

			if (activeFrame == null)
				return false;

			activeIlFrame = activeFrame.QI<ICorDebugILFrame>();
			if (activeIlFrame == null)
				return false;

			var function = activeFrame.GetFunction();
			met = CorSymbolUtil.GetSymbolMethod(function, session);
			return met != null;
		}

		/// <summary>
		/// Returns false without remapping in two cases: there is no symbolized IL frame, or the
		/// frame's function version already equals the current version. Otherwise it returns true,
		/// but only after the remap-complete event has been received.
		/// </summary>
		public static bool UpdateTopFrameIfChanged(this ICorDebugThread thread, CorDebuggerSession session)
		{
			if (!TryGetActiveFrameInformation(thread, session, out var activeIlFrame, out var met)) return false;
			
			var function = activeIlFrame.GetFunction();
			var module = function.GetModule();
			var moduleInfo = session.AppDomainsManager.GetOrCreateModuleInfo(module);
		
			var mvid = moduleInfo.Mvid;

			var token = met.Token;
			var offset = activeIlFrame.GetIPAndMappingResult().offset;
			var versionNumber = function.GetVersionNumber();
			var currentVersionNumber = function.GetCurrentVersionNumber();

			if (currentVersionNumber == versionNumber) return false;

			var threadId = thread.GetThreadId();

			// A failed lookup, or data that is not a leaf, is only logged. The method still goes
			// on to remap.
			if (!session.ActiveStatementsRemappingManager.TryGetNewRemappingData(mvid, token, threadId, (int) offset, (int) versionNumber, out var remappingData) || !remappingData.IsLeaf)
			{
				session.Logger.Error(
					$"Failed to get new remapping data for " +
					$"{nameof(mvid)}: {mvid}, " +
					$"{nameof(token)}: {token}, " +
					$"{nameof(threadId)}: {threadId}, " +
					$"{nameof(offset)}, {offset}, " +
					$"{nameof(versionNumber)}: {versionNumber}");
			}

			session.Logger.Verbose("Start Remap function");
			
			var resetEvent = new ManualResetEvent(false);
			// The handler is registered before the process is continued, so the completion event
			// cannot arrive before anyone listens. Events for another thread, another token or a
			// function whose version still lags are logged and ignored; the subscription ends only
			// when the handler returns true.
			session.EventProcessor.OnFunctionRemapCompleteCalled.AdviseUntil(session.Lifetime, e =>
			{
				if (e.Thread.GetThreadId() != threadId)
				{
					session.Logger.Error($"Received unexpected OnFunctionRemapComplete event. Expected threadId: {threadId}, actual: {e.Thread.GetThreadId()}");
					return false;
				}

				if (e.Function.GetToken() != token)
				{
					session.Logger.Error($"Received unexpected OnFunctionRemapComplete event. Expected token: {token}, actual: {e.Function.GetToken()}");
					return false;
				}

				if (e.Function.GetVersionNumber() != e.Function.GetCurrentVersionNumber())
				{
					session.Logger.Error($"Received unexpected OnFunctionRemapComplete event. VersionNumber = {e.Function.GetVersionNumber()}, CurrentVersionNumber = {e.Function.GetCurrentVersionNumber()}");
					return false;
				}

				session.Logger.Verbose("Remap function ended");
				e.Continue = false;
				resetEvent.Set();
				return true;
			});

			// The thread parameter is replaced by the one fetched by id from the session's
			// process. Every other thread is then suspended, so only this thread runs when
			// Continue(0) resumes in-band.
			HResultsEx.AssertSucceeded(session.CorProcess.GetThread((int) threadId, out thread), "CorProcess.GetThread((uint) threadId, out var thread)");
			HResultsEx.AssertSucceeded(session.CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_SUSPEND, thread), "CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_SUSPEND, thread)");
			HResultsEx.AssertSucceeded(session.CorProcess.Continue(0), "CorProcess.Continue(0)");
			session.ResetTimeStampHandlesAndThreads();

			// WaitOne has no timeout. If no matching remap-complete event ever arrives, this call
			// never returns.
			resetEvent.WaitOne();
			return true;
		}

		
		public static string GetFriendlyThreadName(this ICorDebugThread thread, CorDebuggerSession session)
		{
			// GetActualThreadName assigns the name only just before returning true. On failure
			// this stays an empty string, which non-worker threads get back.
			var threadName = "";
			if (GetActualThreadName(thread, session, ref threadName))
			{
				return threadName;
			}
			
			return thread.IsWorkerThread() ? "Worker thread" : threadName;
		}

		/// <summary>
		/// Reads the private instance fields m_Name and m_ManagedThreadId from the thread's managed
		/// object, using the object's exact metadata type. Any exception is logged and yields
		/// false.
		/// </summary>
		public static bool GetActualThreadName(this ICorDebugThread thread, CorDebuggerSession session, ref string threadName)
		{
			try
			{
				var hr = (HResults) thread.GetObject(out var threadobject);
				// These two results are treated as "no name available" rather than errors. Any
				// other failure is passed to HResultsEx.Assert.
				if (hr is HResults.CorDbgEObjectNotCollected or HResults.RpcEApplicationCalled)
				{
					return false;
				}
				
				
				HResultsEx.Assert(hr, "thread.GetObject(out threadobject)");
				
				var valRef = (threadobject).QI<ICorDebugReferenceValue>();
				
				if (valRef == null || valRef.IsNull())
				{
					return false;
				}

				var valO = valRef.Dereference();
				
				var val = valO.QI<ICorDebugObjectValue>();

				if (val != null)
				{
					var exactType = val.GetExactType().GetMetadataType(session);
					var metaType = MetadataUtil.GetTypeInfoForMetadataType(exactType);

					if (metaType == null)
					{
						return false;
					}

					int managedThreadId = -1;

					foreach (var fi in metaType.GetFields())
					{
						if (fi.IsPrivate && !fi.IsStatic)
						{
							switch (fi.Name)
							{
								case "m_Name":
								case "m_ManagedThreadId":
									HResultsEx.AssertSucceeded(val.GetClass(out var @class), "val.GetClass(out @class)");
									
									HResultsEx.AssertSucceeded(val.GetFieldValue(@class, fi.Token.Value, out var fieldValue), "val.GetFieldValue(val.Class, ((uint)fi.MetadataToken),out fieldValue)");

									switch (fi.Name)
									{
										case "m_Name":
											var strRef = fieldValue.QueryInterface<ICorDebugReferenceValue>();

											if (strRef.IsNull())
											{
												// Inside the switch, continue moves on to the next
												// field, so a null m_Name is skipped instead of
												// returned.
												continue;
											}

											var strObj = strRef.Dereference();
											var str = strObj.QueryInterface<ICorDebugStringValue>();
											threadName = LpwstrHelper.GetString(str.GetString , "Could not get the Thread Name string.");
											
											// A non-null m_Name returns at once, even if
											// m_ManagedThreadId has not been read yet.
											return true;
										case "m_ManagedThreadId":
											var genVal = fieldValue.QueryInterface<ICorDebugGenericValue>();
											managedThreadId = (int) genVal.GetValue();
											break;
									}

									// Exits only the outer switch, and the field loop carries on.
									break;
							}
						}
					}
					
					// Reached only when no non-null m_Name was found. A managed id of 1 is
					// labelled Main Thread. The initial -1, meaning the field was not read, leads
					// to false.
					if (managedThreadId == 1)
					{
						threadName = "Main Thread";
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Exception in GetThreadName()");
			}

			return false;
		}
	}
}
