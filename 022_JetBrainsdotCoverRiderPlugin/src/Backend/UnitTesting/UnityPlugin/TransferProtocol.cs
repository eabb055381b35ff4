/*
 * Helpers for exchanging setup data with the Unity service. The first reads a connection file with
 * a comma-separated pid and port. The second writes the service's configuration parameters to a
 * file as JSON. The third builds the command line that points the service at that config file,
 * with optional debug and logging switches.
 */
using System.IO;
using System.Text;
using JetBrains.Diagnostics;
using JetBrains.dotCover.UnityService.Parameters;
using JetBrains.Util;
using Newtonsoft.Json;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  internal static class ConnectionFileReader
  {
    public static bool TryReadConnectionFile(FileSystemPath filePath, out int unityServicePid, out int unityServicePort)
    {
      // Zeroed up front so every return path assigns both outputs. If only the pid parses, it
      // keeps its value while false is returned, so callers should use the values only on true.
      unityServicePid = 0;
      unityServicePort = 0;

      var connectionInfo = filePath.ReadAllText2().Text;
      // Example: text "1234, 5678" splits into "1234" and " 5678", giving pid 1234 and port 5678
      // (int.TryParse accepts surrounding whitespace). Any tokens after the second are ignored,
      // and text without a comma returns false.
      var tokens = connectionInfo.Split(',');
      if (tokens.Length < 2)
        return false;

      return int.TryParse(tokens[0], out unityServicePid) && int.TryParse(tokens[1], out unityServicePort);
    }
  }

  internal static class UnityServiceConfigFileWriter
  {
    public static void Write(FileSystemPath configFilePath, UnityServiceConfigParameters configParameters)
    {
      var serializer = new JsonSerializer();
      // The JSON writer and the stream writer are both disposed when the using blocks end, which
      // flushes the file.
      using (var sw = new StreamWriter(configFilePath.OpenFileForWriting()))
      using (var writer = new JsonTextWriter(sw))
        serializer.Serialize(writer, configParameters);
    }
  }

  internal static class UnityServiceProcessArgumentsBuilder
  {
    public static string Build(FileSystemPath configFilePath, bool debugMode, LoggingLevel? logLevel)
    {
      var stringBuilder = new StringBuilder();
      // Example: for debug mode with no log level, the result is -ConfigFile=<path> -DebugMode,
      // where the path is run through QuoteIfNeeded. A non-null level adds -EnableLogging and
      // -LogLevel=<level>, and the level is written through its default string formatting.
      stringBuilder.AppendFormat("-{0}={1}", "ConfigFile", configFilePath.FullPath.QuoteIfNeeded());

      if (debugMode)
        stringBuilder.AppendFormat(" -{0}", "DebugMode");

      if (logLevel != null)
      {
        stringBuilder.AppendFormat(" -{0}", "EnableLogging");
        stringBuilder.AppendFormat(" -{0}={1}", "LogLevel", logLevel);
      }

      return stringBuilder.ToString();
    }
  }
}
