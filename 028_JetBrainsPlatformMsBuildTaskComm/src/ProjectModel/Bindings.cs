/*
 * Converts MSBuild evaluation objects into the transport models sent to the peer. The main path
 * pairs an evaluation-time Project with its ProjectInstance. The instance's properties and items
 * are matched back to the evaluation data to decide whether each came from the project itself or
 * from an import. Item definitions, wildcard items, imports and per-target task results are
 * converted alongside. Extension methods named Bind handle leaf types such as task items and
 * metadata, and a separate Bind(Project) produces a lighter description with configurations and
 * plain evaluated properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Util;
using Project = Microsoft.Build.Evaluation.Project;
using RdProject = JetBrains.Platform.MsBuildModel.RdProject;
using RdProjectConfiguration = JetBrains.Platform.MsBuildModel.RdProjectConfiguration;
using RdProjectDescription = JetBrains.Platform.MsBuildModel.RdProjectDescription;
using RdProjectImport = JetBrains.Platform.MsBuildModel.RdProjectImport;
using RdProjectImportId = JetBrains.Platform.MsBuildModel.RdProjectImportId;
using RdProjectItem = JetBrains.Platform.MsBuildModel.RdProjectItem;
using RdProjectItemDefinition = JetBrains.Platform.MsBuildModel.RdProjectItemDefinition;
using RdProjectItemId = JetBrains.Platform.MsBuildModel.RdProjectItemId;
using RdProjectMetadata = JetBrains.Platform.MsBuildModel.RdProjectMetadata;
using RdProjectProperty = JetBrains.Platform.MsBuildModel.RdProjectProperty;
using RdProjectWildcardItem = JetBrains.Platform.MsBuildModel.RdProjectWildcardItem;
using RdTargetResult = JetBrains.Platform.MsBuildModel.RdTargetResult;
using RdTaskItem = JetBrains.Platform.MsBuildModel.RdTaskItem;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public static class Bindings
  {
    [NotNull]
    public static RdProjectDescription Bind(Project project)
    {
      // Configurations come from the searcher over the evaluated project; properties here use the
      // one-argument BindProperties, so none is marked imported.
      var configurationSearcher = new MsBuildProjectConfigurationSearcher();
      var rdProjectConfigurations = configurationSearcher.CollectProjectConfigurations(project).ToList();

      return new RdProjectDescription(
        project.DirectoryPath,
        project.FullPath,
        project.ToolsVersion,
        BindProperties(project.Properties),
        rdProjectConfigurations);
    }

    
    [NotNull]
    public static RdProject Bind(
      [NotNull] Project project,
      [NotNull] ProjectInstance projectInstance)
    {
      // Convenience overload with no target errors, warnings or target results; all three are
      // passed as new empty collections.
      return Bind(project, projectInstance, new List<MsBuildModel.RdLoadError>(), new List<MsBuildModel.RdLoadError>(), new Dictionary<string, ITaskItem[]>());
    }

    [NotNull]
    public static RdProject Bind(Project project, ProjectInstance projectInstance, List<MsBuildModel.RdLoadError> targetErrors, List<MsBuildModel.RdLoadError> targetWarnings, Dictionary<string, ITaskItem[]> resultsByTarget)
    {
      // Each target name maps to one RdTargetResult; a null item array for a target becomes an
      // empty list rather than an error.
      var bindTargetResults = resultsByTarget.Bind();

      return new RdProject(
        BindProperties(project.Properties, projectInstance.Properties),

        BindItems(project.Items, projectInstance.Items),

        BindItemDefinitions(
          project.ItemDefinitions.Values,
          projectInstance.ItemDefinitions.Values),

        new MsBuildProjectWildcardSearcher(projectInstance).Visit(project).ToList(),

        BindImports(project.Imports, projectInstance),

        targetErrors,
        targetWarnings,
        bindTargetResults);
    }

    [NotNull]
    [ItemNotNull]
    private static List<RdTargetResult> Bind(this IDictionary<string, ITaskItem[]> targetResults)
    {
      return targetResults.Select(targetResultWithTargetName => new RdTargetResult(targetResultWithTargetName.Key, targetResultWithTargetName.Value.Bind())).ToList();
    }

    [NotNull]
    [ItemNotNull]
    private static List<RdTaskItem> Bind([CanBeNull] this IEnumerable<ITaskItem> tasks)
    {
      return tasks == null ? new List<RdTaskItem>() : tasks.Select(Bind).ToList();
    }

    [NotNull]
    private static RdTaskItem Bind(this ITaskItem task)
    {
      List<RdProjectMetadata> rdProjectMetadatas = new List<RdProjectMetadata>();
      // Every metadata name on the task item is read back through GetMetadata, and the imported
      // flag is always false for task output.
      foreach (string name in task.MetadataNames)
        rdProjectMetadatas.Add(new RdProjectMetadata(name, task.GetMetadata(name), false));
      return new RdTaskItem(task.ItemSpec, rdProjectMetadatas);
    }

    [NotNull]
    [ItemNotNull]
    private static List<RdProjectImport> BindImports(
      [NotNull] IList<ResolvedImport> projectImports, ProjectInstance projectInstance)
    {
      List<RdProjectImport> rdProjectImports = new List<RdProjectImport>();

      foreach (ResolvedImport projectImport in projectImports)
      {
        // An import is dropped when the condition on its Import element evaluates false against
        // the instance; the id records the project file holding that Import element, not the
        // imported file.
        string conditionOnItem = projectImport.ImportingElement.Condition;
        if (!MsBuildConditionUtils.EvaluateCondition(projectInstance, conditionOnItem))
          continue;

        RdProjectImportId rdProjectImportId = new RdProjectImportId(projectImport.ImportingElement.Project);
        RdProjectImport rdProjectImport = new RdProjectImport(
          rdProjectImportId,
          projectImport.ImportedProject.FullPath,
          projectImport.ImportingElement.Label);

        rdProjectImports.Add(rdProjectImport);
      }
      
      return rdProjectImports;
    }


    /// <summary>
    /// Copies the evaluated name and value of each property in order, with imported always false
    /// and no filtering of empty values.
    /// </summary>
    [NotNull]
    public static List<RdProjectProperty> BindProperties([NotNull] ICollection<ProjectProperty> projectProperties)
    {
      List<RdProjectProperty> rdProjectProperties = new List<RdProjectProperty>();

      foreach (ProjectProperty projectProperty in projectProperties)
      {
        RdProjectProperty rdProjectProperty = new RdProjectProperty(projectProperty.Name, projectProperty.EvaluatedValue, false);
        rdProjectProperties.Add(rdProjectProperty);
      }

      return rdProjectProperties;
    }

    /// <remarks>
    /// This method merges unevaluated and evaluated Project properties together. As rider needs
    /// unevaluated properties in the case of rename refactoring, but the only way to know if value is
    /// actual imported property is to get evaluated value (by project instance) and compare it with unevalauted
    /// values. But it's possible that a few properties with different values points to unevaluated property,
    /// in this case we calculate imported property as a property which is not defined.
    /// </remarks>
    [NotNull]
    public static List<RdProjectProperty> BindProperties(
      [NotNull] ICollection<ProjectProperty> projectProperties,
      [NotNull] ICollection<ProjectPropertyInstance> projectPropertyInstances)
    {
      // Evaluation properties are bucketed by name so each instance property can look up every
      // evaluation entry that shares its name.
      var grouppedByName = new OneToListMap<string, ProjectProperty>();
      foreach (var projectProperty in projectProperties)
        grouppedByName.Add(projectProperty.Name, projectProperty);

      var rdProjectProperties = new List<RdProjectProperty>();
      foreach (var projectPropertyInstance in projectPropertyInstances)
      {
        var name = projectPropertyInstance.Name;
        var evaluatedValue = projectPropertyInstance.EvaluatedValue;
        // Properties with an empty name or an empty evaluated value are dropped from the result
        // entirely, not sent with an empty value.
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(evaluatedValue))
          continue;

        // The first evaluation entry with the same name and the same evaluated value decides the
        // flag. Example: the instance has Foo=b and the evaluation has only Foo=a from this file;
        // nothing matches, so Foo is sent as imported. If Foo=b were defined in this file, it
        // would match and be sent as not imported.
        var propertyCandidate = grouppedByName[name].FirstOrDefault(x => x.EvaluatedValue == evaluatedValue);
        var imported = propertyCandidate == null || propertyCandidate.IsImported;

        var rdProjectProperty = new RdProjectProperty(name, evaluatedValue, imported);
        rdProjectProperties.Add(rdProjectProperty);
      }

      return rdProjectProperties;
    }

    [NotNull]
    public static List<RdProjectItem> BindItems(
      [NotNull] ICollection<ProjectItem> projectItems,
      [NotNull] ICollection<ProjectItemInstance> projectItemInstances)
    {
      // Evaluation items are keyed by their include with separators normalized, so src/a.cs and
      // src\a.cs land under the same key.
      var grouppedByInclude = new OneToListMap<string, ProjectItem>();
      foreach (var projectItem in projectItems)
        grouppedByInclude.Add(Normalize(projectItem.EvaluatedInclude), projectItem);

      var rdProjectItems = new List<RdProjectItem>();
      foreach (var projectItemInstance in projectItemInstances)
      {
        var itemType = projectItemInstance.ItemType;
        var evaluatedInclude = projectItemInstance.EvaluatedInclude;
        // Instance items without an include or an item type are skipped.
        if (string.IsNullOrEmpty(evaluatedInclude) || string.IsNullOrEmpty(itemType))
          continue;

        // Among evaluation items with the same normalized include, the first one with the same
        // item type is taken; if none matches, GetItemId falls back to an id built from the
        // instance.
        var propertyCandidate = grouppedByInclude[Normalize(evaluatedInclude)].FirstOrDefault(x => x.ItemType == itemType);
        var rdProjectItemId = GetItemId(propertyCandidate, projectItemInstance);
        var rdProjectItem = new RdProjectItem(rdProjectItemId, evaluatedInclude, projectItemInstance.Metadata.Bind());
        rdProjectItems.Add(rdProjectItem);
      }

      return rdProjectItems;
    }

    [NotNull]
    private static string Normalize(string evaluatedInclude)
    {
      // Both slash kinds are replaced with the current platform's separator, so on Windows a/b
      // becomes a\b and on other systems a\b becomes a/b.
      return evaluatedInclude.Replace('/', System.IO.Path.DirectorySeparatorChar)
        .Replace('\\', System.IO.Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Chooses one of three id kinds. Without an evaluation item, the id is built from the
    /// instance's evaluated include and type, and the instance must then be non-null. An imported
    /// item keeps its unevaluated include plus the full path of the file that declares it.
    /// Otherwise the unevaluated include and type identify the item within this project.
    /// </summary>
    [NotNull]
    private static RdProjectItemId GetItemId([CanBeNull] ProjectItem projectItem, [CanBeNull] ProjectItemInstance projectItemInstance)
    {
      if (projectItem == null)
      {
        Assertion.AssertNotNull(projectItemInstance, "projectItemInstance should be not null");

        return new MsBuildModel.RdEvaluatedProjectItemId(projectItemInstance.EvaluatedInclude, projectItemInstance.ItemType);
      }
      else if (projectItem.IsImported)
      {
        string containingFile = projectItem.Xml.ContainingProject.FullPath;
        return new MsBuildModel.RdImportedProjectItemId(projectItem.UnevaluatedInclude, containingFile, projectItem.ItemType);
      }
      else
      {
        return new MsBuildModel.RdThisProjectItemId(projectItem.UnevaluatedInclude, projectItem.ItemType);
      }
    }

    [NotNull]
    public static List<RdProjectItemDefinition> BindItemDefinitions(
      [NotNull] ICollection<ProjectItemDefinition> projectItemDefinitions,
      [NotNull] ICollection<ProjectItemDefinitionInstance> projectItemDefinitionInstances)
    {
      var rdProjectItemDefinitions = new List<RdProjectItemDefinition>();

      // One definition is emitted per item type found on the instance, carrying that instance's
      // metadata.
      foreach (var projectItemDefinitionInstance in projectItemDefinitionInstances)
      {
        var rdProjectItemDefinition = new RdProjectItemDefinition(projectItemDefinitionInstance.ItemType, projectItemDefinitionInstance.Metadata.Bind());
        rdProjectItemDefinitions.Add(rdProjectItemDefinition);
      }

      return rdProjectItemDefinitions;
    }

    [NotNull]
    [ItemNotNull]
    public static List<RdProjectMetadata> Bind([NotNull] this IEnumerable<ProjectMetadataInstance> projectMetadatas)
    {
      // Metadata with a null name or value is filtered out before conversion.
      return projectMetadatas.Where(x => x.Name != null && x.EvaluatedValue != null).Select(Bind).ToList();
    }

    [NotNull]
    public static RdProjectMetadata Bind([NotNull] this ProjectMetadataInstance projectMetadata)
    {
      // Instance metadata is always marked imported.
      return new RdProjectMetadata(projectMetadata.Name, projectMetadata.EvaluatedValue, true);
    }

    [NotNull]
    [ItemNotNull]
    public static List<RdProjectItem> Bind([NotNull] this IEnumerable<ProjectItem> projectItems)
    {
      // Items lacking a type or an evaluated include are filtered out; the rest get ids from the
      // evaluation item alone, so the assertion in GetItemId is never reached here.
      return projectItems.Where(x => x.ItemType != null && x.EvaluatedInclude != null).Select(Bind).ToList();
    }

    [NotNull]
    public static RdProjectItem Bind([NotNull] this ProjectItem projectItem)
    {
      var rdProjectItemId = GetItemId(projectItem, null);
      return new RdProjectItem(rdProjectItemId, projectItem.EvaluatedInclude, projectItem.Metadata.Bind());
    }

    [NotNull]
    [ItemNotNull]
    public static List<RdProjectMetadata> Bind([NotNull] this IEnumerable<ProjectMetadata> projectMetadatas)
    {
      return projectMetadatas.Where(x => x.Name != null && x.EvaluatedValue != null).Select(Bind).ToList();
    }

    [NotNull]
    public static RdProjectMetadata Bind([NotNull] this ProjectMetadata projectMetadata)
    {
      // Unlike instance metadata, the imported flag comes from the evaluation metadata itself.
      return new RdProjectMetadata(projectMetadata.Name, projectMetadata.EvaluatedValue, projectMetadata.IsImported);
    }
  }
}
