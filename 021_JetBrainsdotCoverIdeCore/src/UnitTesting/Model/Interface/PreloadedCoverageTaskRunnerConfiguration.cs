/*
 * Holds, unchanged after construction, the settings a preloaded runner is started with. The pool
 * matches a request to a waiting runner by TargetFrameworkId and TargetPlatform alone, so the
 * filters, UseNgenImages and the environment describe a runner but never choose it.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  /// <summary>
  /// What a preloaded runner is started with.
  /// </summary>
  public class PreloadedCoverageTaskRunnerConfiguration
  {
    public PreloadedCoverageTaskRunnerConfiguration(TargetFrameworkId targetFrameworkId, TargetPlatform targetPlatform,
      CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters, bool useNgenImages,
      IReadOnlyList<Tuple<string, string>> additionalEnvironment)
    {
      TargetFrameworkId = targetFrameworkId;
      TargetPlatform = targetPlatform;
      CoverageFilters = coverageFilters;
      AttributeFilters = attributeFilters;
      UseNgenImages = useNgenImages;
      AdditionalEnvironment = additionalEnvironment;
    }

    public TargetFrameworkId TargetFrameworkId { get; }
    public TargetPlatform TargetPlatform { get; }
    public CoverageFilterSet CoverageFilters { get; }
    public AttributeFilterSet AttributeFilters { get; }
    public bool UseNgenImages { get; }
    /// <summary>
    /// Extra environment pairs for the runner; the continuous-testing controller passes null.
    /// </summary>
    public IReadOnlyList<Tuple<string, string>> AdditionalEnvironment { get; }
  }
}
