/*
 * Works out the folder where coverage data for one solution is kept, under the host's persistent
 * folder in "CoverageData". The folder name is built only once, on the first GetDirectory call. It
 * joins the solution name with a platform-independent hash of the solution file path. If the
 * solution cache folder ends in a dot and two digits, other than ".00", that suffix is added too.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Caches;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageDataLocationProvider : ISolutionCoverageDataLocationProvider
  {
    /// <summary>
    /// Lazy, so the solution and its cache folder are read only on first use; after that the path
    /// stays fixed for this component's life.
    /// </summary>
    [NotNull] private readonly Lazy<FileSystemPath> myDirectory;

    [NotNull] private readonly Regex myIndexedSolutionCacheFolderRegex = new Regex(@"\.\d{2}$"); // ".22" or ".03"

    public SolutionCoverageDataLocationProvider(
      [NotNull] ISolution solution,
      [NotNull] ISolutionCaches solutionCaches,
      [NotNull] IApplicationHost applicationHost)
    {
      myDirectory = new Lazy<FileSystemPath>(
        () =>
        {
          var folderName = $"_{solution.Name}.{solution.SolutionFilePath.FullPath.GetPlatformIndependentHashCode()}";
          // Suffix the folder with the cache directory index, except for index "00".
          var matches = myIndexedSolutionCacheFolderRegex.Matches(solutionCaches.GetCacheFolder().FullPath);
          // The pattern is anchored with $, so there is at most one match. For example, a cache
          // folder ending ".03" gives "_Name.<hash>.03", while a folder with no such ending leaves
          // the name unsuffixed.
          if (matches.Count > 0 && !string.Equals(matches[0].Value, ".00"))
          {
            folderName += matches[0].Value;
          }

          return applicationHost.GetHostFolder(HostFolderLifetime.PersistentFolder, ApplicationHostDetails.PerHost) / "CoverageData" / folderName;
        });
    }

    public FileSystemPath GetDirectory() => myDirectory.Value;
  }
}
