/*
 * Prepares a session over a crash dump, where no debug events arrive, by replaying create and load
 * events for the process, its app domains, assemblies, modules and threads through the session's
 * event processor, each parent before its children. While modules are replayed, a module without a
 * symbol reader gets one if a supplied symbol file has the module's file name with a .pdb
 * extension. Threads are examined to choose the one to show, and at the end a single stop event is
 * raised on that thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Util;
using JetBrains.UI.Interop;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.CorDebugThreadTools;

namespace Mono.Debugging.Win32.Utils
{
  public static class ICorDebugProcessUtil
  {
    public static void InitDumpDebugSession([NotNull] this ICorDebugProcess process,
                                            [NotNull] CorDebuggerSession session,
                                            [NotNull] IReadOnlyCollection<FileSystemPath> symbols)
    {
      session.EventProcessor.OnCreateProcess(new CorProcessEventArgs(process));
      ICorDebugThread curThread = null;
      bool isException = false;
      foreach (var corAppDomain in process.GetAppDomains())
      {
        session.EventProcessor.OnCreateAppDomain(new CorAppDomainEventArgs(process, corAppDomain));

        foreach (var corAssembly in corAppDomain.GetAssemblies())
        {
          session.EventProcessor.OnAssemblyLoad(new CorAssemblyEventArgs(corAppDomain, corAssembly));

          foreach (var corModule in corAssembly.GetModules())
          {
            session.EventProcessor.OnModuleLoad(new CorModuleEventArgs(corAppDomain, corModule));
            // The module record is obtained or created here; a module that already has a reader is
            // left as it is.
            var moduleInfo = session.AppDomainsManager.GetOrCreateModuleInfo(corModule);
            if (moduleInfo.Reader != null) continue;

            // For example, a module named C:\app\Foo.dll gives Foo.dll and then a search for a
            // supplied symbol path that ends in Foo.pdb; a name with no separator is skipped.
            var name = FileSystemPath.TryParse(corModule.GetName(), FileSystemPathInternStrategy.Default).PathWithCurrentPlatformSeparators();
            var lastSlashIndex = name.LastIndexOf(FileSystemPath.PathSeparatorChar, StringComparison.Ordinal);
            if (lastSlashIndex == -1) continue;

            string moduleName = name.Substring(lastSlashIndex + 1);
            var pdbFileName = RelativePath.TryParse(Path.ChangeExtension(moduleName, ".pdb"));
            var foundSymbolFile = symbols.FirstOrDefault(x => x.EndsWith(pdbFileName));
            if (foundSymbolFile.IsNullOrEmpty()) continue;

            var reader = session.SymbolReaderFactory.CreateManagedSymbolReader(foundSymbolFile, DebugSymbolsKind.Native, null, session.PathConverter);
            if (reader != null)
            {
              moduleInfo.Reader = reader;
            }
          }
        }

        foreach (var corThread in corAppDomain.GetThreads())
        {
          session.EventProcessor.OnCreateThread(new CorThreadEventArgs(corAppDomain, corThread));
          // A thread with a pending exception becomes the chosen thread even over one chosen
          // earlier, so the last such thread wins, and the stop event becomes an exception event.
          corThread.GetCurrentException(out var exceptionObject).AssertSucceeded("thread.GetCurrentException(out var exceptionObject)");
          if (exceptionObject != null)
          {
            curThread = corThread;
            isException = true;
          }

          // Until a thread is chosen, the first thread whose dump stack has an IL frame with a
          // method known to its module's symbols is taken.
          if (curThread == null)
          {
            var frames = session.StackWalkerFactory.CreateStackWalker(StackWalkerType.Dump).Walk(corThread);
            bool hasManagedCode = frames.Where(x => x is ICorDebugILFrame).Any(x =>
            {
              // Any failure while inspecting a frame counts as no match and does not stop the
              // replay.
              try
              {
                var function = x.GetFunction();
                var module = function.GetModule();
                var moduleInfo = session.AppDomainsManager.GetOrCreateModuleInfo(module);
                if (moduleInfo.Reader == null) return false;

                var method = moduleInfo.Reader.GetMethod(function.GetToken());
                return method != null;
              }
              catch (Exception)
              {
                return false;
              }
            });
            if (hasManagedCode)
              curThread = corThread;
          }
        }
      }

      if (curThread == null)
      {
        // Falls back to the process's first thread; First throws if the process has none.
        curThread = process.GetThreads().First();
      }

      TargetEventArgs args = GetTargetEventArgs();

      args.Process = session.GetProcessInfo();
      args.IsStopEvent = true;
      args.Backtrace = new Backtrace(new CorBacktrace(curThread, session));
      args.Thread = session.GetThread(curThread);
      session.OnTargetEvent(args);

      // Reads isException as the loop left it: an exception event if any thread had a pending
      // exception, a crash event otherwise.
      TargetEventArgs GetTargetEventArgs()
      {
        if (!isException)
        {
          return new TargetEventArgs(TargetEventType.TargetCrashed);
        }
        else
        {
          return new ExceptionTargetEventArgs(TargetEventType.ExceptionThrown, true, true);
        }
      }
    }
  }
}
