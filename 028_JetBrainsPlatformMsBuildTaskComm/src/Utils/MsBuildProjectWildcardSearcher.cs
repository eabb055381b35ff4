/*
 * Lists the wildcard item includes of a project and of the files it imports, using a project
 * instance to evaluate conditions and expand property references. An item is reported only if its
 * Include contains '*' or '?', its own condition and every parent's condition evaluate to true,
 * and the expansion succeeds. For each item it reports the expanded include and exclude, the
 * metadata whose conditions hold, and an id built from the raw include text. Items from imported
 * files get an id that also records the path of the file that declares them.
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
      foreach (var item in element.Items)
      {
        var itemType = item.ItemType;
        // Blank or whitespace-only values are treated as missing, so an empty Exclude becomes null
        // and is not expanded.
        var include = string.IsNullOrWhiteSpace(item.Include) ? null : item.Include;
        var exclude = string.IsNullOrWhiteSpace(item.Exclude) ? null : item.Exclude;
        
        if (include == null) 
          continue;

        // An include without '*' or '?' is a plain list of items rather than a wildcard, so it is
        // not reported.
        if (include.IndexOfAny(new[] {'*', '?'}) == -1)
          continue;

        if (!MsBuildConditionUtils.EvaluateCondition(myProjectInstance, item.Condition))
          continue;

        // The item's own condition is checked before the conditions of its enclosing groups, and
        // any false condition excludes the item.
        if (!MsBuildConditionUtils.EvaluateParentConditions(myProjectInstance, item))
          continue;

        var expandedInclude = myProjectInstance.ExpandString(include);
        var expandedExclude = exclude != null ? myProjectInstance.ExpandString(exclude) : null;

        if (expandedInclude == null)
          continue;

        var metadata = new List<RdProjectMetadata>();
        foreach (var metadatum in item.Metadata)
        {
          if (!MsBuildConditionUtils.EvaluateCondition(myProjectInstance, metadatum.Condition))
            continue;

          // Metadata values are expanded against the same instance. Each entry records whether the
          // item came from an imported file.
          var metaValue = myProjectInstance.ExpandString(metadatum.Value);
          if (metaValue == null)
            continue;

          metadata.Add(new RdProjectMetadata(metadatum.Name, metaValue, isImported));
        }

        var itemId = !isImported 
            ? new RdThisProjectItemId(include, itemType) 
            : (RdProjectItemId) new RdImportedProjectItemId(include, element.FullPath, itemType);

        var res = new RdProjectWildcardItem(itemId, expandedInclude, expandedExclude, metadata);
        result.Add(res);
      }
    }
  }
}
