/*
 * Evaluates an MSBuild project file and reports its imports, its evaluated properties and a
 * separate property set for each configuration/platform pair found in conditions. Calculate
 * creates a build manager and a project collection for each call and disposes both at the end. It
 * loads the project with the caller's global properties and finds the configurations with
 * MsBuildProjectConfigurationSearcher. CreateConfigurations then reloads the same file once for
 * each pair, using the same collection and build manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Properties
{
  public class ProjectPropertiesCalculator
  {
    [NotNull] private readonly IProjectCollectionFactory myProjectCollectionFactory;
    [NotNull] private readonly ILogger                   myLogger;

    public ProjectPropertiesCalculator([NotNull] IProjectCollectionFactory projectCollectionFactory)
    {
      myProjectCollectionFactory = projectCollectionFactory;
      myLogger = Logger.GetLogger("ProjectProperties");
    }

    /// <summary>
    /// Returns true only when the condition parses as a configuration/platform test and both names
    /// match, ignoring case. For example, "'$(Configuration)|$(Platform)' == 'Debug|AnyCPU'"
    /// matches platform "anycpu" with configuration "DEBUG". It does not match "Release", and an
    /// unparsable condition never matches.
    /// </summary>
    public static bool Matches(string condition, string platform, string configuration)
    {
      var parsed = MsBuildProjectConfigurationSearcher.ParseCondition(condition);
      return parsed != null && 
             string.Equals(parsed.Configuration, configuration, StringComparison.OrdinalIgnoreCase) && 
             string.Equals(parsed.Platform, platform, StringComparison.OrdinalIgnoreCase);
    }

    [NotNull]
    public RdCalculatePropertiesResult Calculate([NotNull] MsBuildPath path, [NotNull] RdCalculatePropertiesContext context)
    {
      myLogger.Info("Calculate project properties for {0}", path.FullPath);

      using (var buildManager = new BuildManager())
      using (var projectCollection = myProjectCollectionFactory.Create()){
      {
        //create project from an actual file
        var propertyMap = context.Properties.ToDictionary(x => x.Name, x => x.Value);
        var project = projectCollection.LoadProject(path.FullPath, propertyMap, null);
        // The list holds the full path of every file the project imports, in the order MSBuild
        // reports them.
        var imports = project.Imports.Select(x => x.ImportedProject.FullPath).ToList();
        var instance = buildManager.GetProjectInstanceForBuild(project);

        var staticProperties =Bindings.BindProperties(project.Properties, instance.Properties);
        var finder = new MsBuildProjectConfigurationSearcher();
        var configurations = finder.CollectProjectConfigurations(project); 
        // The static properties come from the evaluation that used only the caller's properties.
        // Each profile comes from a separate evaluation.
        var profiles =  CreateConfigurations(projectCollection, buildManager, path, propertyMap, configurations);

        var result = new RdCalculatePropertiesResult(imports, staticProperties, profiles);

        return result;
      }}
    }

    [NotNull]
    private List<RdCalculatePropertiesConfiguration> CreateConfigurations
    (
      [NotNull] ProjectCollection projectCollection, 
      [NotNull] BuildManager buildManager,
      [NotNull] MsBuildPath projectFilePath, 
      [NotNull] Dictionary<string, string> propertiesMap, 
      [NotNull] ICollection<RdProjectConfiguration> projectConfigurations
    )
    {
      var result = new List<RdCalculatePropertiesConfiguration>();
      foreach (var p in projectConfigurations)
      {
        // Before each load, the loaded projects and the build caches are cleared so that results
        // from the previous evaluation do not carry into this one.
        projectCollection.UnloadAllProjects();
        buildManager.ResetCaches();

        // The copy ignores case, so Configuration and Platform replace any caller key that differs
        // only in case, such as "configuration". The caller's map stays unchanged.
        var map = new Dictionary<string, string>(propertiesMap, StringComparer.OrdinalIgnoreCase);
        map["Configuration"] = p.Configuration;
        map["Platform"] = p.Platform;

        var project = projectCollection.LoadProject(projectFilePath.FullPath, map, null);
        var instance = buildManager.GetProjectInstanceForBuild(project);
        var properties = Bindings.BindProperties(project.Properties, instance.Properties);
        result.Add(new RdCalculatePropertiesConfiguration(p, properties));
      }
      // Results follow the order in which the configurations collection enumerates. An empty
      // collection gives an empty list.
      return result;
    }
  }
}
