// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.WindowsMessages): window message
// numbers of the Windows API.
namespace JetBrains.Interop.WinApi
{
  public enum WindowsMessages : uint
  {
    WM_ACTIVATE = 0x0006,
    WM_PARENTNOTIFY = 0x0210,
    WM_KEYDOWN = 0x0100,
    WM_LBUTTONDOWN = 0x0201,
    WM_SIZE = 0x0005,
    WM_SIZING = 0x0214,
  }
}
