/*
 * Writes verbose log dumps of a project load. It logs the request context and then the result. For
 * each loaded project, the result dump covers errors, warnings, item definitions, items,
 * properties, imports, wildcards and non-empty target results. The public Log extension methods
 * return their argument, so they can sit inline in a call chain. Item ids are rendered by a
 * visitor that gives one text form per id kind, and metadata lists by FormatMetadata.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Logger = JetBrains.Util.Logger;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public static class LoggingHelper
  {
    /// <summary>
    /// Shared logger, also used by InternalUtil to record reflection failures.
    /// </summary>
    public static readonly ILogger Logger = JetBrains.Util.Logger.GetLogger("ProjectModel");

    /// <summary>
    /// Logs the context's properties and its targets to build, each list preceded by its count, and
    /// returns the context unchanged.
    /// </summary>
    public static RdProjectLoadContext Log([NotNull] this RdProjectLoadContext content)
    {
      Logger.Verbose("Project load context:");
      Logger.Verbose("  Context properties ({0}): ", content.Properties.Count);
      foreach (var property in content.Properties)
        Logger.Verbose("    {0} = '{1}'", property.Name, property.Value);

      Logger.Verbose("  Targets to build ({0}): ", content.Targets.Count);
      foreach (var target in content.Targets)
        Logger.Verbose("    {0}", target);

      return content;
    }
    
    public static RdProjectLoadResult Log([NotNull] this RdProjectLoadResult result)
    {
      if (result.FatalError != null)
        Logger.Verbose("Fatal Error: {0}", result.FatalError.PresentableTest);

      foreach (var project in result.Projects)
      {
        // Projects in the result are told apart by their TargetFramework property. When the lookup
        // yields null, a placeholder text is logged instead.
        var targetFramework = project.Properties.Where(x => x.Name == "TargetFramework").SingleItem();
        var targetFrameworkValue = targetFramework != null ? targetFramework.EvaluatedValue : "Unknown target framework";
        Logger.Verbose("Project load result for: {0}", targetFrameworkValue);
        Log(project);
      }

      return result;
    }

    private static void Log([NotNull] RdProject project)
    {
      foreach (var error in project.TargetErrors)
        Logger.Verbose("  Target error: {0}", error.PresentableTest);

      foreach (var warning in project.TargetWarnings)
        Logger.Verbose("  Target warning: {0}", warning.PresentableTest);

      Logger.Verbose("  {0} item definitions", project.ItemDefinitions.Count);
      foreach (var definition in project.ItemDefinitions)
      {
        Logger.Verbose("    {0}{1}", definition.ItemType, FormatMetadata(definition.Metadata));
      }

      Logger.Verbose("  {0} items", project.Items.Count);
      foreach (var item in project.Items)
      {
        // The tripled braces print literal braces around the id, giving for example Id:{This
        // ItemType=Compile, UnevaluatedInclude=*.cs}.
        Logger.Verbose("    {0} = {1}{2} Id:{{{3}}}", item.Id.ItemType, item.EvaluatedInclude, FormatMetadata(item.Metadata), ProjectItemIdFormatter.Format(item.Id));
      }

      Logger.Verbose("  {0} properties", project.Properties.Count);
      foreach (var property in project.Properties)
      {
        Logger.Verbose("    {0} = {1} (IsImported={2})", property.Name, property.EvaluatedValue, property.IsImported);
      }

      Logger.Verbose("  {0} imports", project.Imports.Count);
      foreach (var import in project.Imports)
      {
        Logger.Verbose("    {0} [Label={1}] Id:{{{2}}}", import.ProjectPath, import.Label, import.Id.Project);
      }

      Logger.Verbose("  {0} wildcards", project.WildcardItems.Count);
      foreach (var wildcard in project.WildcardItems)
      {
        Logger.Verbose("    Include = {0} Exclude = {1}{2} Id:{{{3}}}", wildcard.Include, wildcard.Exclude, FormatMetadata(wildcard.Metadata), ProjectItemIdFormatter.Format(wildcard.Id));
      }

      foreach (var targetResult in project.TargetResults)
      {
        // Targets that produced no items are left out of the dump.
        if (targetResult.TargetItems.Count > 0)
        {
          Logger.Verbose("  {0} '{1}' target results", targetResult.TargetItems.Count, targetResult.Target);
          foreach (var targetItem in targetResult.TargetItems)
            Logger.Verbose("    {0} [{1}]", targetItem.ItemSpec, FormatMetadata(targetItem.Metadata));
        }
      }
    }
    
    /// <summary>
    /// Returns an empty string when there is no metadata, so such lines end without brackets.
    /// Otherwise Link=a.cs and Visible=false give " [Link = a.cs,Visible = false]", including the
    /// leading space.
    /// </summary>
    private static string FormatMetadata([NotNull] List<RdProjectMetadata> metadata)
    {
      if (metadata.IsEmpty())
        return string.Empty;

      var metadatas = metadata.Select(projectMetadata => $"{projectMetadata.Name} = {projectMetadata.EvaluatedValue}").AggregateString<string>(",");
      return $" [{metadatas}]";
    }

    /// <summary>
    /// Format runs one shared stateless instance on the id. There is one text form for each id
    /// kind: this-project, imported or evaluated.
    /// </summary>
    private sealed class ProjectItemIdFormatter : ProjectItemIdVisitor<string>
    {
      private static readonly ProjectItemIdFormatter ourInstance = new ProjectItemIdFormatter();

      public static string Format(RdProjectItemId id)
      {
        return ourInstance.Visit(id);
      }

      protected override string VisitThisProjectItem(RdThisProjectItemId id)
      {
        return $"This ItemType={id.ItemType}, UnevaluatedInclude={id.UnevaluatedInclude}";
      }

      protected override string VisitImportedProjectItem(RdImportedProjectItemId id)
      {
        return $"Import ItemType={id.ItemType}, UnevaluatedInclude={id.UnevaluatedInclude}, ImportProjectFile={id.ImportProjectFile}";
      }
      
      protected override string VisitEvaluatedProjectItem(RdEvaluatedProjectItemId id)
      {
        return $"Evaluated ItemType={id.ItemType}, EvaluatedInclude={id.EvaluatedInclude}";
      }
    }
  }
}
