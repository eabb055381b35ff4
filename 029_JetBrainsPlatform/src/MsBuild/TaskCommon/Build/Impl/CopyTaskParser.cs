/*
 * Recognizes MSBuild Copy task log messages that name a source file and a destination file, and
 * turns the first match into an RdCopyTaskResult with absolute paths and UTC modification times.
 * The message is first normalized to ASCII double quotes. The patterns are then tried in list
 * order, and relative paths are resolved against the project file path. The result is null when no
 * pattern matches, when a captured path is empty, or when either file is missing on disk.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal class CopyTaskParser
  {
    private readonly ILogger myLogger;

    public CopyTaskParser(ILogger logger) { myLogger = logger; }

    /// <summary>
    /// Each path group stops at the closing quote because it excludes quotes and the characters |
    /// &lt; &gt; ? *.
    /// </summary>
    private static readonly Regex ourDidNotCopyBecauseOfFileMatchPattern = new Regex(@"Did not copy from file ""(?<source>[^""|<>?*]*)"" to file ""(?<destination>[^""|<>?*]*)"" because the ""(?<paramName>[^""|<>?*]*)"" parameter was set to ""(?<paramValue>[^""|<>?*]*)"" in the project and the files' sizes and timestamps match.");

    // Example: Creating hard link to copy "C:\Program Files (x86)\Microsoft Visual Studio 12.0\VSSDK\AssemblyReference\Microsoft.Build.Framework.dll" to "C:\sources\ReSharper\resharper\bin\R#10.Debug\v2\Microsoft.Build.Framework.dll".
    private static readonly Regex ourHardLinkCommentPattern = new Regex(@"Creating hard link to copy ""(?<source>[^""|<>?*]*)"" to ""(?<destination>[^""|<>?*]*)""");

    // Example: Copying file from "C:\Program Files (x86)\Microsoft Visual Studio 12.0\VSSDK\AssemblyReference\Microsoft.Build.Framework.dll" to "C:\sources\ReSharper\resharper\bin\R#10.Debug\v2\Microsoft.Build.Framework.dll".
    private static readonly Regex ourFileCommentPattern = new Regex(@"Copying file from ""(?<source>[^""|<>?*]*)"" to ""(?<destination>[^""|<>?*]*)""");
    
    // Example: Copying file "PentaScope.txt" to "..\..\..\_bin\debug\PentaScope.txt".
    // Source file path is relative to the project dir
    // Destination file path is relative to the dir with the built assembly
    private static readonly Regex ourFileCommentWithougFromPattern = new Regex(@"Copying file ""(?<source>[^""|<>?*]*)"" to ""(?<destination>[^""|<>?*]*)""");

    /// <summary>
    /// This pattern captures the same source and destination pair from the message logged when a
    /// link could not be used.
    /// </summary>
    private static readonly Regex ourRetryingAsFileCopyPattern = new Regex(@"Could not use a link to copy ""(?<source>[^""|<>?*]*)"" to ""(?<destination>[^""|<>?*]*)""");
    
    //Example: Creating symbolic link to copy "C:\Program Files (x86)\Microsoft Visual Studio 12.0\VSSDK\AssemblyReference\Microsoft.Build.Framework.dll" to "C:\sources\ReSharper\resharper\bin\R#10.Debug\v2\Microsoft.Build.Framework.dll".
    private static readonly Regex ourSymbolicLinkCommentPattern = new Regex(@"Creating symbolic link to copy ""(?<source>[^""|<>?*]*)"" to ""(?<destination>[^""|<>?*]*)""");

    /// <summary>
    /// A message is parsed by the first pattern in this list that matches, and later patterns are
    /// not tried.
    /// </summary>
    private static IEnumerable<Regex> ourPatterns = new List<Regex> {ourDidNotCopyBecauseOfFileMatchPattern, ourHardLinkCommentPattern, ourFileCommentPattern, ourFileCommentWithougFromPattern, ourRetryingAsFileCopyPattern, ourSymbolicLinkCommentPattern};


    internal RdCopyTaskResult TryParseFromCopyTaskMessage(string targetName, string message, MsBuildPath projectFilePath) {
      myLogger.Verbose("try parse: {0}", message);

      // Messages can contain typographic quotes, but every pattern only accepts the ASCII quote,
      // so both curly forms are replaced first.
      char[] doubleQuotes = {'“', '”'};
      var normalMessage = message;
      foreach (var quote in doubleQuotes)
      {
        normalMessage = normalMessage.Replace(quote, '"');
      }

      foreach (var pattern in ourPatterns)
      {
        var match = pattern.Match(normalMessage);
        if (!match.Success)
        {
          continue;
        }

        var sourceFilePathString = match.Groups["source"].Value;
        var destinationFilePathString = match.Groups["destination"].Value;
        // A match with an empty path is logged as an error and ends parsing with null, without
        // trying the remaining patterns.
        if (string.IsNullOrEmpty(sourceFilePathString) ||
            string.IsNullOrEmpty(destinationFilePathString)) {
          myLogger.Error("can't parse message {0}", message);
          return null;
        }

        // EnsureAbsolute resolves a relative path, such as "PentaScope.txt", against the project
        // file path.
        MsBuildPath sourceFilePath = new MsBuildPath(sourceFilePathString).EnsureAbsolute(projectFilePath);
        MsBuildPath destinationFilePath = new MsBuildPath(destinationFilePathString).EnsureAbsolute(projectFilePath);
        // A missing file on either side gives null silently, unlike the empty-path case above.
        if (!sourceFilePath.ExistsFile || !destinationFilePath.ExistsFile) {
          return null;
        }

        // The timestamps are read only after both existence checks pass.
        var sourceTime = sourceFilePath.FileModificationTimeUtc;
        var destTime = destinationFilePath.FileModificationTimeUtc;
        return new RdCopyTaskResult(true, false, null, targetName, sourceFilePath.FullPath,
          destinationFilePath.FullPath, sourceTime, destTime);
      }

      return null;
    }
  }
}
