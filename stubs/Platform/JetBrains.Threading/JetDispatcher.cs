// Stand-in for the maker's threading library (JetBrains.Threading.JetDispatcher): the UI thread's message pump; here
// the WinForms one.
namespace JetBrains.Threading
{
  public static class JetDispatcher
  {
    public static void PumpMessagesOnce() => System.Windows.Forms.Application.DoEvents();
  }
}
