/*
 * Collects the distinct evaluated include values of items from the given project instances,
 * keeping only items whose type is a build input. Input types are a fixed set of well-known item
 * types plus, per project, the include values of its AvailableItemName items. Item types are
 * matched ignoring case, but include values are deduplicated case-sensitively across all projects,
 * and each survivor becomes an RdBuildProjectItem.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal static class AppropriateProjectItemsExtractor
  {
    private static class CompileInputItemAnalyzerSettings
    {
      public static readonly ISet<string> UsefulInputTypes;

      public const string ItemTypeWithAdditionalTypes = "AvailableItemName";

      static CompileInputItemAnalyzerSettings()
      {
        UsefulInputTypes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
          "ApplicationDefinition",
          "Page",
          "Compile",
          "Content",
          "EmbeddedResource",
          "Resource",
          "SplashScreen",
          "XamlAppDef",
          "EntityDeploy",
          "DesignDataWithDesignTimeCreatableTypes",
          "DesignData"
        };
      }
    }

    internal static List<RdBuildProjectItem> GetItems(IEnumerable<ProjectInstance> projectInstances)
    {
      var buildRelatedItems = new HashSet<string>();

      foreach (var projectInstance in projectInstances)
      {
        // A fresh copy per project keeps one project's AvailableItemName additions from applying
        // to other projects, e.g. an AvailableItemName item with include Foo makes Foo items count
        // only in that project.
        var usefulInputTypes = CompileInputItemAnalyzerSettings.UsefulInputTypes.ToSet();
        usefulInputTypes.AddRange(projectInstance.Items.Where(x => string.Compare(x.ItemType, CompileInputItemAnalyzerSettings.ItemTypeWithAdditionalTypes, System.StringComparison.OrdinalIgnoreCase) == 0).Select(x => x.EvaluatedInclude));

        foreach (var item in projectInstance.Items)
        {
          var isInputType = usefulInputTypes.Contains(item.ItemType);
          if (!isInputType)
            continue;

          buildRelatedItems.Add(item.EvaluatedInclude);
        }
      }

      return buildRelatedItems.Select(x => new RdBuildProjectItem(x)).ToList();
    }
  }
}
