// Stand-in for the maker's UI interop library (JetBrains.UI.Interop.HResultsEx): assertions and checks over
// raw HRESULTs; a failed assertion throws the COMException of the code.
using JetBrains.Interop.WinApi;

namespace JetBrains.UI.Interop
{
  public static class HResultsEx
  {
    public const int S_OK = 0;

    public static void AssertSucceeded(this int hr, string message)
    {
      var exception = HResultHelpers.GetExceptionIfFailed(hr, message);
      if (exception != null) throw exception;
    }

    public static void Assert(HResults hr, string message) => AssertSucceeded((int) hr, message);

    public static bool FAILED(this int hr) => HResultHelpers.FAILED(hr);

    public static bool IsSuccessful(this int hr) => HResultHelpers.SUCCEEDED(hr);

    public static bool Succeeded(this HResults hr) => HResultHelpers.SUCCEEDED((int) hr);

    public static string GetFullMessageForHr(this int hr) => HResultHelpers.GetFullMessageForHr((HResults) hr);
  }
}
