/*
 * Converts MSBuild evaluation objects into Rd* model objects. The description overload reads only
 * the evaluated Project. The full overload pairs each Project collection with its ProjectInstance
 * counterpart. The instance supplies the values that reach the model, and the Project is consulted
 * only to tell whether a property or item came from an import and which element declared an item.
 * Metadata, task items and target outputs pass through the small Bind extension overloads, and
 * GetItemId picks one of three item identity kinds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.Util;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  [SuppressMessage("ReSharper", "ParameterTypeCanBeEnumerable.Local")]
  public static class Bindings
  {
    /// <summary>
    /// Describes a project before a full load: its directory, path and tools version, its evaluated
    /// properties (each flagged as not imported), and the configurations the searcher finds.
    /// </summary>
    public static RdProjectDescription Bind([NotNull] Project project)
    {
      var projectConfigurations = new MsBuildProjectConfigurationSearcher().CollectProjectConfigurations(project).ToList();
      return new RdProjectDescription(
        project.DirectoryPath, project.FullPath, project.ToolsVersion,
        BindProperties(project.Properties),
        projectConfigurations);
    }

    /// <summary>
    /// Overload for a load without target outcomes: target errors, warnings and results all start
    /// as empty collections.
    /// </summary>
    public static RdProject Bind([NotNull] Project project, ProjectInstance projectInstance)
    {
      return Bind(project, projectInstance, new List<RdLoadError>(), new List<RdLoadError>(), new Dictionary<string, ITaskItem[]>());
    }

    /// <summary>
    /// The error and warning lists are stored as given. resultsByTarget becomes one RdTargetResult
    /// per entry, in the dictionary's enumeration order.
    /// </summary>
    public static RdProject Bind([NotNull] Project project, ProjectInstance projectInstance, List<RdLoadError> targetErrors, List<RdLoadError> targetWarnings, Dictionary<string, ITaskItem[]> resultsByTarget)
    {
      var targets = Bind(resultsByTarget);
      return new RdProject(
        BindProperties(project.Properties, projectInstance.Properties),
        BindItems(project.Items, projectInstance.Items),
        BindItemDefinitions(project.ItemDefinitions.Values, projectInstance.ItemDefinitions.Values),
        new MsBuildProjectWildcardSearcher(projectInstance).Visit(project).ToList(),
        BindImports(project.Imports, projectInstance),
        targetErrors,
        targetWarnings,
        targets);
    }

    /// <summary>
    /// Turns each target's output items into an RdTargetResult named after the target.
    /// </summary>
    [NotNull]
    private static List<RdTargetResult> Bind(this IDictionary<string, ITaskItem[]> targetResults)
    {
      return targetResults.Select(targetResultWithTargetName =>
        new RdTargetResult(targetResultWithTargetName.Key, targetResultWithTargetName.Value.Bind())).ToList();
    }

    [NotNull]
    private static List<RdTaskItem> Bind(this IEnumerable<ITaskItem> tasks)
    {
      // A target whose output array is null gets an empty item list instead of failing.
      if (tasks == null)
        return new List<RdTaskItem>();

      return tasks.Select(Bind).ToList();
    }

    [NotNull]
    private static RdTaskItem Bind(this ITaskItem task)
    {
      var metadata = new List<RdProjectMetadata>();
      // MetadataNames is a non-generic collection, hence the string casts; each task item
      // metadatum is flagged as not imported.
      foreach (var metadataName in task.MetadataNames)
      {
        metadata.Add(new RdProjectMetadata((string) metadataName, task.GetMetadata((string) metadataName), false));
      }

      return new RdTaskItem(task.ItemSpec, metadata);
    }

    [NotNull]
    private static List<RdProjectImport> BindImports([CanBeNull] IList<ResolvedImport> projectImports, [NotNull] ProjectInstance projectInstance)
    {
      var imports = new List<RdProjectImport>();
      foreach (var projectImport in projectImports)
      {
        var condition = projectImport.ImportingElement.Condition;
        // We need filter here import elements which was exclude by import conditions
        // Because in pair with dotnet sdk such as Microsoft.NET.Sdk we will get duplicated targets
        if (MsBuildConditionUtils.EvaluateCondition(projectInstance, condition))
        {
          // The id keeps the Import element's Project attribute as written, while the resolved
          // full path of the imported file is stored next to it.
          var id = new RdProjectImportId(projectImport.ImportingElement.Project);
          var import = new RdProjectImport(id, projectImport.ImportedProject.FullPath, projectImport.ImportingElement.Label);
          imports.Add(import);
        }                
      }

      return imports;
    }

    [NotNull]
    public static List<RdProjectProperty> BindProperties(
      [NotNull] ICollection<ProjectProperty> projectProperties)
    {
      var properties = new List<RdProjectProperty>();
      foreach (var projectProperty in projectProperties)
      {
        // With no instance to compare against, each property is reported as not imported.
        var property = new RdProjectProperty(projectProperty.Name, projectProperty.EvaluatedValue, false);
        properties.Add(property);
      }

      return properties;
    }

    [NotNull]
    public static List<RdProjectProperty> BindProperties(
      [NotNull] ICollection<ProjectProperty> projectProperties, [NotNull] ICollection<ProjectPropertyInstance> projectPropertyInstances)
    {
      // Several declarations can share a name, so each name maps to a list of candidate
      // declarations.
      var projectPropertyByName = new OneToListMap<string, ProjectProperty>();
      foreach (var property in projectProperties) 
        projectPropertyByName.Add(property.Name, property);

      var properties = new List<RdProjectProperty>();
      foreach (var projectPropertyInstance in projectPropertyInstances)
      {
        var name = projectPropertyInstance.Name;
        var evaluatedValue = projectPropertyInstance.EvaluatedValue;

        // Empty property value, either an initialised skeleton, or empty property element
        // Both would show as empty nodes in the UI
        // Skip these empty values
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(evaluatedValue))
          continue;

        // A declaration matches only if its evaluated value equals the instance value. Example: if
        // the instance holds OutputPath = bin/Release/ and the project file declares OutputPath
        // with that value, IsImported comes from that declaration. If no declaration evaluates to
        // that value, the property is treated as imported.
        var xml = projectPropertyByName[name].FirstOrDefault(x => x.EvaluatedValue == evaluatedValue);
        var isImported = xml == null || xml.IsImported;
        var property = new RdProjectProperty(name, evaluatedValue, isImported);
        properties.Add(property);
      }

      return properties;
    }

    [NotNull]
    public static List<RdProjectItem> BindItems([NotNull] ICollection<ProjectItem> projectItems, [NotNull] ICollection<ProjectItemInstance> projectItemInstances)
    {
      // Declarations are keyed by include with separators normalized, so an instance include
      // written with / still finds a declaration written with \.
      var projectItemByName = new OneToListMap<string, ProjectItem>();
      foreach (var projectItem in projectItems)
      {
        projectItemByName.Add(Normalize(projectItem.EvaluatedInclude), projectItem);
      }

      var items = new List<RdProjectItem>();
      foreach (var projectItemInstance in projectItemInstances)
      {
        var itemType = projectItemInstance.ItemType;
        var evaluatedInclude = projectItemInstance.EvaluatedInclude;
        // Instance items with an empty include or item type are dropped from the model.
        if (string.IsNullOrEmpty(evaluatedInclude) || string.IsNullOrEmpty(itemType))
          continue;

        // Among declarations with the same normalized include, the first one of the same item type
        // wins. If none matches, projectItem is null and GetItemId falls back to an evaluated id.
        var projectItem = projectItemByName[Normalize(evaluatedInclude)].FirstOrDefault(x => x.ItemType == itemType);
        var id = GetItemId(projectItem, projectItemInstance);
        // Metadata comes from the instance, so the ProjectMetadataInstance overload flags every
        // metadatum as imported.
        var item = new RdProjectItem(id, evaluatedInclude, Bind(projectItemInstance.Metadata));
        items.Add(item);
      }

      return items;
    }

    /// <summary>
    /// Rewrites both / and \ to the current platform's separator; for example, on Windows src/a.cs
    /// becomes src\a.cs.
    /// </summary>
    private static string Normalize(string evaluatedInclude)
    {
      return evaluatedInclude.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Picks the identity. With no matched declaration, it builds an evaluated id from the
    /// instance. For a declaration inside an import, it builds an imported id that carries the
    /// declaring file. Otherwise it builds a this-project id that keeps the unevaluated include,
    /// for example *.cs rather than each matched file.
    /// </summary>
    [NotNull]
    private static RdProjectItemId GetItemId([CanBeNull] ProjectItem projectItem, [NotNull] ProjectItemInstance projectItemInstance)
    {
      if (projectItem == null)
      {
        Assertion.AssertNotNull(projectItemInstance, "projectItemInstance should be not null");
        return new RdEvaluatedProjectItemId(projectItemInstance.EvaluatedInclude, projectItemInstance.ItemType);
      }

      if (projectItem.IsImported)
      {
        // Xml.ContainingProject is the file holding the item element; for an imported item that is
        // the imported file, not the project being loaded.
        var importedFile = projectItem.Xml.ContainingProject.FullPath;
        return new RdImportedProjectItemId(projectItem.UnevaluatedInclude, importedFile, projectItem.ItemType);
      }

      return new RdThisProjectItemId(projectItem.UnevaluatedInclude, projectItem.ItemType);
    }
    
    [NotNull]
    public static List<RdProjectItemDefinition> BindItemDefinitions(
      [NotNull] ICollection<ProjectItemDefinition> projectItemDefinitions,
      [NotNull] ICollection<ProjectItemDefinitionInstance> projectItemDefinitionInstances)
    {
      var definitions = new List<RdProjectItemDefinition>();
      // Each definition instance yields its item type and its metadata, bound through the
      // ProjectMetadataInstance overload.
      foreach (var projectItemDefinitionInstance in projectItemDefinitionInstances)
      {
        var projectMetadataInstances = projectItemDefinitionInstance.Metadata;
        var metadataInstances = Bind(projectMetadataInstances);
        var definition = new RdProjectItemDefinition(projectItemDefinitionInstance.ItemType, metadataInstances);
        definitions.Add(definition);
      }

      return definitions;
    }

    [NotNull]
    public static List<RdProjectMetadata> Bind(
      [NotNull] this IEnumerable<ProjectMetadataInstance> projectMetadatas)
    {
      // Metadata with a null name or null value are skipped before binding.
      return projectMetadatas
        .Where(x => x.Name != null && x.EvaluatedValue != null)
        .Select(Bind)
        .ToList();
    }

    [NotNull]
    public static RdProjectMetadata Bind([NotNull] this ProjectMetadataInstance projectMetadata)
    {
      // Instance metadata is always flagged as imported.
      return new RdProjectMetadata(projectMetadata.Name, projectMetadata.EvaluatedValue, true);
    }

    [NotNull]
    public static List<RdProjectItem> Bind([NotNull] this IEnumerable<ProjectItem> projectItems)
    {
      // Items with a null item type or null include are skipped.
      return projectItems
        .Where(x => x.ItemType != null && x.EvaluatedInclude != null)
        .Select(Bind)
        .ToList();
    }

    [NotNull]
    public static RdProjectItem Bind([NotNull] this ProjectItem projectItem)
    {
      // projectItem is non-null here, so GetItemId never reaches the branch that reads the
      // instance, and null is passed for it.
      var id = GetItemId(projectItem, null);
      return new RdProjectItem(id, projectItem.EvaluatedInclude, Bind(projectItem.Metadata));
    }

    [NotNull]
    public static List<RdProjectMetadata> Bind([NotNull] this IEnumerable<ProjectMetadata> projectMetadatas)
    {
      return projectMetadatas
        .Where(x => x.Name != null && x.EvaluatedValue != null)
        .Select(Bind)
        .ToList();
    }

    [NotNull]
    public static RdProjectMetadata Bind([NotNull] this ProjectMetadata projectMetadata)
    {
      // Unlike the instance overload, this one takes the import flag from the declaration itself.
      return new RdProjectMetadata(projectMetadata.Name, projectMetadata.EvaluatedValue, projectMetadata.IsImported);
    }
  }
}
