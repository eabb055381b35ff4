using JetBrains.Util.Interop;

namespace Mono.Debugging.Win32
{
  public partial class StringAdaptor
  {
    /// <summary>The whole text of the string; the length the runtime reports is the exact one.</summary>
    public string Value => LpwstrHelper.GetString(UnwrapString().GetString, "Cannot take the string value.", true);
  }
}
