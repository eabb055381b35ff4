/*
 * Lists the wildcard items that a project and its imports declare, keeping only those whose own
 * and enclosing conditions hold for the given project instance. Include, Exclude and metadata
 * values are expanded against that instance. The item's id keeps the raw Include text and, for
 * imports, the path of the file that declares it.
 */
using System.Collections.Generic;
using JetBrains.Platform.MsBuildModel;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public class MsBuildProjectWildcardSearcher : MsBuildProjectFilesVisitor<RdProjectWildcardItem>
  {
    private readonly ProjectInstance myProjectInstance;

    public MsBuildProjectWildcardSearcher(ProjectInstance projectInstance)
    {
      myProjectInstance = projectInstance;
    }

    protected override void VisitInternal(ProjectRootElement element, bool isImported, HashSet<RdProjectWildcardItem> result)
    {
      foreach (var itemElement in element.Items)
      {
        var rdProjectType = itemElement.ItemType;
        // A blank or whitespace-only Include or Exclude counts as absent.
        var includeString = string.IsNullOrWhiteSpace(itemElement.Include) ? null : itemElement.Include;
        var excludeString = string.IsNullOrWhiteSpace(itemElement.Exclude) ? null : itemElement.Exclude;

        if (includeString == null || (includeString.IndexOfAny(new[] {'*', '?'}) == -1))
          continue;
        
        if (!MsBuildConditionUtils.EvaluateCondition(myProjectInstance, itemElement.Condition))
          continue;
        if (!MsBuildConditionUtils.EvaluateParentConditions(myProjectInstance, itemElement))
          continue;

        // Expansion replaces property references with their values; the id below still uses the
        // unexpanded includeString.
        var include = myProjectInstance.ExpandString(includeString);
        var exclude = excludeString != null ? myProjectInstance.ExpandString(excludeString) : null;

        if (include == null)
          continue;

        var metadata = new List<RdProjectMetadata>();
        foreach (var metadataElement in itemElement.Metadata)
        {
          // Metadata with a false condition is dropped, but the item itself is still listed.
          if (!MsBuildConditionUtils.EvaluateCondition(myProjectInstance, metadataElement.Condition))
            continue;

          var metadataName = metadataElement.Name;
          var metadataValue = myProjectInstance.ExpandString(metadataElement.Value);

          if (metadataValue != null)
          {
            // Each metadata entry records whether it came from an imported file.
            metadata.Add(new RdProjectMetadata(metadataName, metadataValue, isImported));
          }
        }

        // Imported items also record the path of the file that declares them.
        var projectItemId = isImported
          ? (RdProjectItemId) new RdImportedProjectItemId(includeString, element.FullPath, rdProjectType)
          : new RdThisProjectItemId(includeString, rdProjectType);
        var wildcard = new RdProjectWildcardItem(projectItemId, include, exclude, metadata);
        result.Add(wildcard);
      }
    }
  }
}
