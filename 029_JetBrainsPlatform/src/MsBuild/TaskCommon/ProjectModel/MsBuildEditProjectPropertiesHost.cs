/*
 * Builds the edit-properties view of an MSBuild project for a protocol session. It loads the
 * project with the session's global properties into a fresh project collection and gets a build
 * instance for it from a BuildManager. The evaluated properties are bound to the instance's
 * properties. It then reloads the project once for each configuration and platform pair found in
 * it, and publishes the related import files, per-configuration properties and base properties as
 * the session's EvaluatedResult. A static helper tests whether a parsed condition names a given
 * configuration and platform.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.EditProperties;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class MsBuildEditProjectPropertiesHost
  {
    private readonly IProjectCollectionFactory myProjectCollectionFactory;
    private readonly ILogger myLogger = Logger.GetLogger("Properties");

    public MsBuildEditProjectPropertiesHost(IProjectCollectionFactory projectCollectionFactory)
    {
      myProjectCollectionFactory = projectCollectionFactory;
    }

    public void HandleSession(Lifetime lifetime, RdEditProjectPropertiesSession session,
      ToolsetContext toolsetContext)
    {
      myLogger.Info("Handle edit properties session for {0}", session.ProjectFilePath.QuoteIfNeeded());
      var msBuildPath = new MsBuildPath(session.ProjectFilePath);

      var manager = new BuildManager();
      var collection = myProjectCollectionFactory.Create();
      // The collection is disposed when the session lifetime ends. CreateConfigurations reuses the
      // same collection, so it must stay alive until all reloads are done.
      lifetime.AddDispose(collection);
      // Clears anything already loaded, so the next load is evaluated with exactly these global
      // properties.
      collection.UnloadAllProjects();
      
      // Duplicate property names make ToDictionary throw, which aborts the session handling.
      var propertiesMap = session.Properties.ToDictionary(x => x.Name, x => x.Value);

      // A null tools version makes MSBuild use the collection's default tools version.
      var loadedProject = collection.LoadProject(msBuildPath.FullPath, propertiesMap, null);
      var loadedProjectInstance = manager.GetProjectInstanceForBuild(loadedProject);

      var bindProperties = Bindings.BindProperties(loadedProject.Properties,
        loadedProjectInstance.Properties);

      var projectImportTraverser = new ProjectImportTraverser(msBuildPath, loadedProjectInstance);

      var configurations = CreateConfigurations(loadedProject, collection, msBuildPath, propertiesMap, manager);
      var editProjectProperties = new RdEditProjectProperties(projectImportTraverser.GetRelatedFiles().ToList(x => x.Name),
        configurations, bindProperties);

      session.EvaluatedResult.Value = editProjectProperties;
    }

    /// <summary>
    /// Each pair reloads the project into the same collection, unloading the previous one first.
    /// Only the configuration currently being evaluated stays loaded.
    /// </summary>
    private List<RdEditProjectPropertiesConfiguration> CreateConfigurations(Project loadedProject,
      ProjectCollection collection, MsBuildPath projectFilePath, Dictionary<string, string> propertiesMap,
      BuildManager buildManager)
    {
      var configurationSearcher = new MsBuildProjectConfigurationSearcher();
      var configurations = configurationSearcher.CollectProjectConfigurations(loadedProject);
      // ToList runs every load eagerly and in order, while the collection is still alive, rather
      // than leaving a lazy query.
      return configurations.Select(
        x =>
        {
          collection.UnloadAllProjects();
          // The copy is case-insensitive, so the overrides below replace a session entry in any
          // casing. For example, a session value "configuration"="Release" is overwritten by this
          // pair's value instead of being kept alongside it.
          var map = new Dictionary<string, string>(propertiesMap, System.StringComparer.OrdinalIgnoreCase);
          var configuration = x.Configuration;
          var platform = x.Platform;
          map["Configuration"] = configuration;
          map["Platform"] = platform;
          
          var loadedProjectFile = collection.LoadProject(projectFilePath.FullPath, map, null);
          var projectInstanceForBuild = buildManager.GetProjectInstanceForBuild(loadedProjectFile);
          var properties = Bindings.BindProperties(loadedProjectFile.Properties, projectInstanceForBuild.Properties);
          
          return new RdEditProjectPropertiesConfiguration(platform, configuration, properties);
        }).ToList();
    }

    /// <summary> Check whether project's properties match a specified platform and configuration </summary>
    public static bool Matches(string condition, string platform, string configuration)
    {
      // Returns false when the condition cannot be parsed. Note that the parameter order is
      // platform first, configuration second, and both comparisons ignore case.
      var parsedProjectConfiguration = MsBuildProjectConfigurationSearcher.ParseCondition(condition);
      return parsedProjectConfiguration != null &&
             string.Equals(parsedProjectConfiguration.Configuration, configuration,
               System.StringComparison.OrdinalIgnoreCase) &&
             string.Equals(parsedProjectConfiguration.Platform, platform, System.StringComparison.OrdinalIgnoreCase);
    }
  }
}
