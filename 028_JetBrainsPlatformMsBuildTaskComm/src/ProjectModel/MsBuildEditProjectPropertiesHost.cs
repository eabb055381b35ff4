/*
 * Evaluates an MSBuild project for a property-editing session and publishes the results back on
 * the session. HandleSession builds a new project collection that is disposed with the lifetime,
 * loads the project with the session's properties as global properties, and pairs its declared
 * properties with their evaluated values. CreateConfigurations then reloads the same file once per
 * configuration and platform pair found in it, with those two values forced, in the same
 * collection. The result combines the names of the related import files, the per-configuration
 * maps and the base map, and is assigned to session.EvaluatedResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.EditProperties;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class MsBuildEditProjectPropertiesHost
  {
    private readonly IProjectCollectionFactory myProjectCollectionFactory;
    private readonly ILogger myLogger;

    public MsBuildEditProjectPropertiesHost(IProjectCollectionFactory projectCollectionFactory)
    {
      myProjectCollectionFactory = projectCollectionFactory;
      myLogger = Logger.GetLogger("Properties");
    }

    public void HandleSession(Lifetime lifetime, RdEditProjectPropertiesSession session, ToolsetContext toolsetContext)
    {
      myLogger.Info("Handle edit properties session for {0}", session.ProjectFilePath.QuoteIfNeeded());
      var projectFilePath = new MsBuildPath(session.ProjectFilePath);
      var buildManager = new BuildManager();

      var collection = myProjectCollectionFactory.Create();
      lifetime.AddDispose(collection);
      // Unloading first makes LoadProject evaluate the file anew instead of handing back a project
      // already held by the collection.
      collection.UnloadAllProjects();

      // ToDictionary throws if two session properties share a name, and its keys are
      // case-sensitive, unlike the copies made per configuration.
      var propertiesMap = session.Properties.ToDictionary(x => x.Name, x => x.Value);
      var loadedProject = collection.LoadProject(projectFilePath.FullPath, propertiesMap, null);
      var projectInstanceForBuild = buildManager.GetProjectInstanceForBuild(loadedProject);
      // Pairs each declared property of the loaded project with its value in the instance produced
      // for a build.
      var propertyValueMap = Bindings.BindProperties(loadedProject.Properties, projectInstanceForBuild.Properties);
      
      var projectImportTraverser = new ProjectImportTraverser(projectFilePath, projectInstanceForBuild);
      var configurations = CreateConfigurations(loadedProject, collection, projectFilePath, propertiesMap, buildManager);

      var evaluated = new RdEditProjectProperties(projectImportTraverser.GetRelatedFiles().Select(x => x.Name).ToList(), configurations, propertyValueMap);
      // Assigning the value is the only way the evaluated result reaches the session; nothing is
      // returned.
      session.EvaluatedResult.Value = evaluated;
    }

    /// <summary>
    /// Returns false when the condition cannot be parsed; otherwise both the configuration and the
    /// platform must match, ignoring case.
    /// </summary>
    public static bool Matches(string condition, string platform, string configuration)
    {
      var rdProjectConfiguration = MsBuildProjectConfigurationSearcher.ParseCondition(condition);
      var configurationMatch = rdProjectConfiguration != null
        && string.Equals(rdProjectConfiguration.Configuration, configuration, StringComparison.OrdinalIgnoreCase)
        && string.Equals(rdProjectConfiguration.Platform, platform, StringComparison.OrdinalIgnoreCase);
      return configurationMatch;
    }

    /// <summary>
    /// The Select runs eagerly through ToList, so every configuration is loaded and evaluated
    /// before this method returns.
    /// </summary>
    private List<RdEditProjectPropertiesConfiguration> CreateConfigurations(Project loadedProject, ProjectCollection collection,
      MsBuildPath projectFilePath, Dictionary<string, string> propertiesMap, BuildManager buildManager)
    {
      var searcher = new MsBuildProjectConfigurationSearcher();
      var projectConfigurations = searcher.CollectProjectConfigurations(loadedProject);
      return projectConfigurations
        .Select(x =>
        {
          // Unloads the previous configuration's project, and also the one loaded in
          // HandleSession, so each load evaluates with its own global properties.
          collection.UnloadAllProjects();
          // The copy ignores case, so a session key "configuration" is overwritten by
          // "Configuration" below instead of sitting beside it as a second global property.
          var localProperties = new Dictionary<string, string>(propertiesMap, StringComparer.OrdinalIgnoreCase);
          var configuration = x.Configuration;
          var platform = x.Platform;
          localProperties["Configuration"] = configuration;
          localProperties["Platform"] = platform;
          var projectWithConfiguration = collection.LoadProject(projectFilePath.FullPath, localProperties, null);
          var projectInstanceForBuild = buildManager.GetProjectInstanceForBuild(projectWithConfiguration);
          var valueMap = Bindings.BindProperties(projectWithConfiguration.Properties, projectInstanceForBuild.Properties);
          return new RdEditProjectPropertiesConfiguration(platform, configuration, valueMap);
        })
        .ToList();
    }
  }
}
