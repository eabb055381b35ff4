// Stand-in for the maker's utility library (JetBrains.Util.XmlUtil): XML text: the text that escaped XML stands for.
namespace JetBrains.Util
{
  public static class XmlUtil
  {
    public static string UnescapeXmlString(string text) => System.Net.WebUtility.HtmlDecode(text);
  }
}
