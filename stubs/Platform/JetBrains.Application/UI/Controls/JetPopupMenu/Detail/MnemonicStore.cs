// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.Detail.MnemonicStore):
// texts with mnemonics (an ampersand before the access key).
namespace JetBrains.Application.UI.Controls.JetPopupMenu.Detail
{
  public static class MnemonicStore
  {
    /// <summary>The text without its mnemonic marks; a doubled ampersand stays as one.</summary>
    public static string RemoveMnemonicMark(string text) => text?.Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");
  }
}
