using System.Collections.Generic;
using System.Text;

namespace JetBrains.Profiler.Windows.Argument.Utils
{
  public static class IISConfigurationBuilderUtil
  {
    private const string ConfigSwitch = "/config:";

    /// <summary>
    /// Splits IIS Express's command line into its configuration file (the /config: switch's value, unquoted; null
    /// without one) and the other switches, as given.
    /// </summary>
    public static void ParseCommandLine_IISExpress(string commandLine, out string portArgument, out string configPath)
    {
      configPath = null;
      var others = new List<string>();
      foreach (var token in Split(commandLine ?? ""))
      {
        if (token.StartsWith(ConfigSwitch, System.StringComparison.OrdinalIgnoreCase))
          configPath = token.Substring(ConfigSwitch.Length).Trim('"');
        else
          others.Add(token);
      }
      portArgument = string.Join(" ", others);
    }

    public static IISExpressArgument MakeIISExpressArgument(string exePath, string portArgument, string configPath, string url, bool runBrowser) =>
      new IISExpressArgument
      {
        FileName = exePath,
        SiteArgument = portArgument,
        ConfigPath = configPath,
        Url = url,
        RunBrowser = runBrowser,
        RunBrowserArgument = GetBrowserArgument(url),
      };

    /// <summary>What the browser is started with: the site's address; null without one.</summary>
    public static string GetBrowserArgument(string url) => string.IsNullOrEmpty(url) ? null : url;

    /// <summary>Splits at spaces outside double quotes; the quotes stay in the tokens.</summary>
    private static IEnumerable<string> Split(string commandLine)
    {
      var token = new StringBuilder();
      var quoted = false;
      foreach (var c in commandLine)
      {
        if (c == '"')
          quoted = !quoted;
        if (c == ' ' && !quoted)
        {
          if (token.Length > 0) yield return token.ToString();
          token.Clear();
          continue;
        }
        token.Append(c);
      }
      if (token.Length > 0) yield return token.ToString();
    }
  }
}
