/*
 * Recognizes the messages MSBuild's Copy task writes for a copied, linked or skipped file, and
 * turns them into a copy result with absolute paths and the modification times of both files.
 * TryParseFromCopyTaskMessage first turns curly quotes into straight ones, then tries the static
 * regex list in order. It resolves the captured paths against the project file path. It returns
 * null when no pattern matches, when a capture is empty, or when either file is missing. The only
 * instance state is the logger.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  class CopyTaskParser
  {
    /// <summary>
    /// Each pattern captures a quoted source path and a quoted destination path. The path groups
    /// exclude quotes, pipes, angle brackets, question marks and asterisks, so a path containing
    /// one of these never matches. The patterns are unanchored, so text before or after the
    /// sentence is allowed.
    /// </summary>
    private static readonly Regex ourDidNotCopyBecauseOfFileMatchPattern =
      new Regex(
        "Did not copy from file \"(?<source>[^\"|<>?*]*)\" to file \"(?<destination>[^\"|<>?*]*)\" because the \"(?<paramName>[^\"|<>?*]*)\" parameter was set to \"(?<paramValue>[^\"|<>?*]*)\" in the project and the files' sizes and timestamps match.");
    private static readonly Regex ourHardLinkCommentPattern =
      new Regex(
        "Creating hard link to copy \"(?<source>[^\"|<>?*]*)\" to \"(?<destination>[^\"|<>?*]*)\"");
    private static readonly Regex ourFileCommentPattern =
      new Regex("Copying file from \"(?<source>[^\"|<>?*]*)\" to \"(?<destination>[^\"|<>?*]*)\"");
    private static readonly Regex ourFileCommentWithougFromPattern =
      new Regex("Copying file \"(?<source>[^\"|<>?*]*)\" to \"(?<destination>[^\"|<>?*]*)\"");
    private static readonly Regex ourRetryingAsFileCopyPattern =
      new Regex(
        "Could not use a link to copy \"(?<source>[^\"|<>?*]*)\" to \"(?<destination>[^\"|<>?*]*)\"");
    private static readonly Regex ourSymbolicLinkCommentPattern =
      new Regex(
        "Creating symbolic link to copy \"(?<source>[^\"|<>?*]*)\" to \"(?<destination>[^\"|<>?*]*)\"");
    /// <summary>
    /// The patterns are tried in this order and the first successful match wins. For example,
    /// Copying file from "a.dll" to "bin\a.dll" fails the first two patterns and is captured by the
    /// third, with source a.dll.
    /// </summary>
    private static IEnumerable<Regex> ourPatterns = new List<Regex>
    {
      ourDidNotCopyBecauseOfFileMatchPattern,
      ourHardLinkCommentPattern,
      ourFileCommentPattern,
      ourFileCommentWithougFromPattern,
      ourRetryingAsFileCopyPattern,
      ourSymbolicLinkCommentPattern
    };
    
    private readonly ILogger myLogger;

    public CopyTaskParser(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// Extract source and destination file path from message in Copy task logger event
    /// </summary>
    /// <returns><see cref="RdCopyTaskResult"/> instance or <see langword="null"/> if message from Copy task logger can't be parsed</returns>
    [CanBeNull]
    internal RdCopyTaskResult TryParseFromCopyTaskMessage(string targetName, string message, MsBuildPath projectFilePath)
    {
      myLogger.Verbose("try parse: {0}", message);

      // Messages may use typographic quotes, which the patterns would not match, so both kinds are
      // replaced with straight quotes first.
      var charactersToReplace = new[] {'“', '”'};
      const char replaceBy = '"';
      var data = message;
      foreach (var charToReplace in charactersToReplace)
        data = data.Replace(charToReplace, replaceBy);

      foreach (var pattern in ourPatterns)
      {
        var match = pattern.Match(data);
        if (match.Success)
        {
          var sourcePath = match.Groups["source"].Value;
          var destinationPath = match.Groups["destination"].Value;
          if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destinationPath))
          {
            myLogger.Error("can't parse message {0}", message);
            return null;
          }
          var sourceFilePath = new MsBuildPath(sourcePath).EnsureAbsolute(projectFilePath);
          var destinationFilePath = new MsBuildPath(destinationPath).EnsureAbsolute(projectFilePath);
          // do not save Copy task with nonexistent files (build script can copy non-existent file in case of some error)
          if (!sourceFilePath.ExistsFile || !destinationFilePath.ExistsFile)
            return null;

          // Modification times are read only after the existence check, so both come from files
          // seen on disk at parse time.
          var srcLastWriteTimeUtc = sourceFilePath.FileModificationTimeUtc;
          var dstLastWriteTimeUtc = destinationFilePath.FileModificationTimeUtc;

          return new RdCopyTaskResult(true, false,  null, targetName, sourceFilePath.FullPath, destinationFilePath.FullPath, srcLastWriteTimeUtc, dstLastWriteTimeUtc);
        }
      }
      return null;
    }
  }
}
