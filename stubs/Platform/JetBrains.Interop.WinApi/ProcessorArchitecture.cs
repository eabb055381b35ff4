// Stand-in for the maker's Windows API library (JetBrains.Interop.WinApi.ProcessorArchitecture): the processor
// architectures of the Windows SDK (PROCESSOR_ARCHITECTURE_*).
namespace JetBrains.Interop.WinApi
{
  public enum ProcessorArchitecture : ushort
  {
    X86 = 0,
    AMD64 = 9
  }
}
