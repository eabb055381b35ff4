// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): the interfaces that the
// debugger implements and hands to the runtime (managed callback, data target, library provider).
namespace JetBrains.Debugger.CorApi.ComInterop
{
  /// <summary>Receives the runtime's debug events; see Eventing.CorManagedCallback.</summary>
  public interface ICorDebugManagedCallback
  {
  }

  /// <summary>Gives the debugging services read access to a target, such as a dump.</summary>
  public interface ICorDebugDataTarget
  {
  }

  /// <summary>Loads the debugging libraries (mscordbi, DAC) that match a target runtime.</summary>
  public interface ICLRDebuggingLibraryProvider
  {
    unsafe int ProvideLibrary(string pwszFileName, uint dwTimestamp, uint dwSizeOfImage, void** phModule);
  }
}
