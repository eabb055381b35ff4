/*
 * Answers runtime requests for a debugging library by file name. It takes the last runtime the
 * enumerator reports, joins that runtime's directory with the requested name and, if the result is
 * an existing absolute file, loads it. The loaded DLL is bound to the provider's lifetime, and its
 * handle is written to phModule.
 */
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.DataFlow;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Interop;
using Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration;

namespace Mono.Debugging.Win32.ComInterfacesImpl
{
  public class CLRDebuggingLibraryProviderImpl : ICLRDebuggingLibraryProvider
  {
    [NotNull] private readonly Lifetime myLifeTime;
    [NotNull] private readonly IRuntimeEnumerator myRuntimeEnumerator;
    [NotNull] private readonly ILogger myLogger = JetBrains.Util.Logger.GetLogger<CLRDebuggingLibraryProviderImpl>();

    public CLRDebuggingLibraryProviderImpl([NotNull] Lifetime lifeTime, [NotNull] IRuntimeEnumerator runtimeEnumerator)
    {
      myLifeTime = lifeTime;
      myRuntimeEnumerator = runtimeEnumerator;
    }

    public unsafe int ProvideLibrary(string fileName, uint timestamp, uint sizeOfImage, void** phModule)
    {
      // Only the last runtime in enumeration order is used; an empty enumeration returns -1, a
      // failing HRESULT.
      var runtimes = myRuntimeEnumerator.EnumerateRuntimeInfos().ToList();
      var lastRuntime = runtimes.LastOrDefault();
      if (lastRuntime == null)
        return -1;

      FileSystemPath publicLibDirectory = lastRuntime.RuntimeDirectory;
      var path = FileSystemPath.TryParse(Path.Combine(publicLibDirectory.FullPath, fileName));

      // Rejects a name that does not parse or that yields a relative path, a path invalid on this
      // OS or a file that does not exist; each case returns -1.
      if (path.IsEmpty ||
          !path.IsAbsolute ||
          !path.IsValidOnCurrentOS ||
          !path.ExistsFile)
      {
        return -1;
      }

      // The DLL stays loaded for as long as myLifeTime; its native handle is returned through
      // phModule.
      NativeDll nativeDll = NativeDllsLoader.LoadDllExact(myLifeTime, path);
      *phModule = nativeDll.Handle;
      return HResultsEx.S_OK;
    }
  }
}
