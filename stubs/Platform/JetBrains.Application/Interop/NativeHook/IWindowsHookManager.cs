// Stand-in for the IDE platform's Windows hooks (JetBrains.Application.Interop.NativeHook.IWindowsHookManager): the
// hooks that follow windows moving on screen. Plain: there are no native hooks here.
namespace JetBrains.Application.Interop.NativeHook
{
  public interface IWindowsHookManager
  {
  }

  public class WindowsHookManager : IWindowsHookManager
  {
  }
}
