/*
 * Replays the state of a process opened from a dump as if it were running live. It raises
 * create-process, app-domain, assembly, module and thread events on the session's event processor,
 * in nesting order. Along the way it attaches PDB readers, found among the supplied symbol files,
 * to modules that have none. It then picks one thread to present and raises a single stop event
 * for it. Two continue helpers resume the debuggee and then advance the session's debuggee
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.SymReaders;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.Enc;
using Mono.Debugging.Win32.FrameWrappers;
using Mono.Debugging.Utils;
using JetBrains.Diagnostics;
using JetBrains.Util;

namespace Mono.Debugging.Win32.Utils
{
	public static class ICorDebugProcessUtil
	{
		/// <summary>
		/// The presented thread is chosen in this order. First comes any thread that has a current
		/// exception; if several do, the last one enumerated wins, and this also turns the stop
		/// into an unhandled-exception event. Next comes the first thread whose dump stack walk has
		/// an IL frame with a symbol method. Otherwise it is the process's first thread.
		/// </summary>
		public static void InitDumpDebugSession([NotNull] this ICorDebugProcess process, [NotNull] CorDebuggerSession session, [NotNull] IReadOnlyCollection<FileSystemPath> symbols)
		{
			session.EventProcessor.OnCreateProcess(new CorProcessEventArgs(process));
			ICorDebugThread entryPointThread = null;
			bool isException = false;

			foreach (var appDomain in ICorDebugProcessEx.GetAppDomains(process))
			{
				session.EventProcessor.OnCreateAppDomain(new CorAppDomainEventArgs(process, appDomain));
				foreach (var corDebugAssembly in ICorDebugAppDomainEx.GetAssemblies(appDomain))
				{
					session.EventProcessor.OnAssemblyLoad(new CorAssemblyEventArgs(appDomain, corDebugAssembly));
					foreach (var corDebugModule in ICorDebugAssemblyEx.GetModules(corDebugAssembly))
					{
						session.EventProcessor.OnModuleLoad(new CorModuleEventArgs(appDomain, corDebugModule));

						var moduleInfo = session.AppDomainsManager.GetOrCreateModuleInfo(corDebugModule);
						if (moduleInfo.Reader == null)
						{
							// PDB matching uses only the file name. For a module named
							// C:\app\Foo.dll, Foo.dll becomes Foo.pdb, and the first symbol path
							// ending in Foo.pdb is used. A module name with no separator gets no
							// reader.
							var modulePath = FileSystemPath.TryParse(corDebugModule.GetName(), FileSystemPathInternStrategy.INTERN).PathWithCurrentPlatformSeparators();
							int lastSlash = modulePath.LastIndexOf(FileSystemPath.PathSeparatorChar, StringComparison.Ordinal);
							if (lastSlash != -1)
							{
								string moduleFileName = modulePath.Substring(lastSlash + 1);
								RelativePath pdb = RelativePath.TryParse(System.IO.Path.ChangeExtension(moduleFileName, ".pdb"));
								FileSystemPath pdbPath = symbols.FirstOrDefault(x => x.EndsWith(pdb)); 

								if (!pdbPath.IsNullOrEmpty())
								{
									IMetadataImportHolder metadata = MetadataImportHolderUtil.CreateMetadataImportHolderSafe(session.Lifetime, corDebugModule, moduleInfo.Metadata, session.Logger);
									IManagedSymbolReader reader = session.SymbolReaderFactory.CreateManagedSymbolReader(
										session.Lifetime,
										pdbPath,
										DebugSymbolsKind.Pdb,
										metadata,
										session.PathResolutionManager)?.Reader;
									
									// If reader creation yields nothing, the module is left
									// without symbols rather than failing the session.
									if (reader != null)
									{
										moduleInfo.Reader = reader;
									}
								}
							}
						}
					}
				}
				
				foreach (var thread in ICorDebugAppDomainEx.GetThreads(appDomain))
				{
					session.EventProcessor.OnCreateThread(new CorThreadEventArgs(appDomain, thread));

					HResultsEx.AssertSucceeded(thread.GetCurrentException(out var exceptionObject), "thread.GetCurrentException(out var exceptionObject)");

					// This check runs for every thread. A later thread with an exception therefore
					// replaces an earlier pick, even one chosen for its symbols.
					if (exceptionObject != null)
					{
						entryPointThread = thread;
						isException = true;
					}

					if (entryPointThread == null)
					{
						// The stack is walked only while no thread has been chosen yet. Frame
						// lookups that throw count as having no symbols, so one bad frame cannot
						// abort the setup.
						var frames = session.StackWalkerFactory.CreateStackWalker(CorDebugThreadTools.StackWalkerType.Dump).Walk(thread);
						bool hasFrameWithDebugSymbols = frames.Where(x => x.Is<ICorDebugILFrame>()).Any(x =>
						{
							try
							{
								var function = x.GetFunction();
								var module = function.GetModule();
								CorModuleInfo corModuleInfo = session.AppDomainsManager.GetOrCreateModuleInfo(module);

								return corModuleInfo.Reader?.GetMethod(x.GetToken()) != null;
							}
							catch (Exception)
							{
								return false;
							}
						});

						if (hasFrameWithDebugSymbols)
						{
							entryPointThread = thread;
						}
					}
				}
			}

			if (entryPointThread == null)
			{
				// First() throws if the process reports no threads at all.
				entryPointThread = ICorDebugProcessEx.GetThreads(process).First();
			}

			var args = isException ? new ExceptionTargetEventArgs(TargetEventType.UnhandledException, true, true)
				: new TargetEventArgs(TargetEventType.TargetStopped);

			args.Process = session.GetProcessInfo();
			args.IsStopEvent = true;
			args.Thread = session.ThreadsManager.GetThread(entryPointThread);

			session.OnTargetEvent(args);
		}

		/// <summary>
		/// The timestamp is incremented whatever HRESULT Continue returns. The HRESULT is handed
		/// back to the caller unchecked.
		/// </summary>
		public static int ContinueWithTimeStamp(this ICorDebugProcess process, IDebuggeeTimeStamp timeStamp, bool outOfBand = false)
		{
			int hresult = process.Continue(outOfBand.ToInt());
			
			timeStamp.IncrementDebuggeeTimestamp();
			return hresult;
		}

		/// <summary>
		/// Same order as ContinueWithTimeStamp: resume first, then advance the timestamp. No result
		/// is returned.
		/// </summary>
		public static void ContinueAllThreadsWithTimeStamp(this ICorDebugProcess process, IDebuggeeTimeStamp timeStamp, ICorDebugThread exceptThis = null, bool outOfBand = false)
		{
			process.ContinueAllThreads(exceptThis, outOfBand);
			
			timeStamp.IncrementDebuggeeTimestamp();
		}
	}
}
