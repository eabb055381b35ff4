/*
 * Evaluates an MSBuild project and reports its imports, its properties and the properties of each
 * configuration it declares. Calculate loads the project with the caller's global properties and
 * binds the evaluated properties to those of a build-ready ProjectInstance. Then, for each
 * configuration found by MsBuildProjectConfigurationSearcher, it reloads the project with
 * Configuration and Platform overridden and binds those properties the same way. The BuildManager
 * and ProjectCollection live only for one Calculate call and are disposed at its end. Matches
 * tests a property-group condition against a configuration and platform.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Properties
{
  public class ProjectPropertiesCalculator
  {
    private readonly IProjectCollectionFactory myProjectCollectionFactory;
    private readonly ILogger myLogger;

    public ProjectPropertiesCalculator(IProjectCollectionFactory projectCollectionFactory)
    {
      myProjectCollectionFactory = projectCollectionFactory;
      myLogger = Logger.GetLogger("ProjectProperties");
    }

    /// <summary>
    /// Returns false when the condition cannot be parsed as a configuration. Both parts compare
    /// ignoring case, so 'Debug|AnyCPU' matches configuration debug with platform anycpu.
    /// </summary>
    public static bool Matches(string condition, string platform, string configuration)
    {
      var projectConfiguration = MsBuildProjectConfigurationSearcher.ParseCondition(condition);
      return projectConfiguration != null
             && string.Equals(projectConfiguration.Configuration, configuration, System.StringComparison.OrdinalIgnoreCase)
             && string.Equals(projectConfiguration.Platform, platform, System.StringComparison.OrdinalIgnoreCase);
    }

    public RdCalculatePropertiesResult Calculate(MsBuildPath path, RdCalculatePropertiesContext context)
    {
      myLogger.Info("Calculate project properties for {0}", path.FullPath);

      using (var buildManager = new BuildManager())
      using (var projectCollection = myProjectCollectionFactory.Create())
      {
        // ToDictionary throws if two context properties share the same name.
        var propertiesMap = context.Properties.ToDictionary(x => x.Name, x => x.Value);
        var project = projectCollection.LoadProject(path.FullPath, propertiesMap, toolsVersion: null);

        // Full paths of the imported files, in the order the evaluated Imports list gives them.
        var imports = project.Imports.Select(x => x.ImportedProject.FullPath).ToList();

        var evaluatedProperties = project.Properties;
        // GetProjectInstanceForBuild gives the instance the build manager works with; its
        // properties are paired with the evaluated ones from the same load.
        var projectInstance = buildManager.GetProjectInstanceForBuild(project);

        var projectProperties = Bindings.BindProperties(evaluatedProperties, projectInstance.Properties);

        var finder = new MsBuildProjectConfigurationSearcher();

        var projectConfigurations = finder.CollectProjectConfigurations(project);
        var configurations = CreateConfigurations(projectCollection, buildManager, path, propertiesMap, projectConfigurations);

        var result = new RdCalculatePropertiesResult(imports, projectProperties, configurations);

        return result;
      }
    }

    private List<RdCalculatePropertiesConfiguration> CreateConfigurations(ProjectCollection projectCollection, BuildManager buildManager, MsBuildPath projectFilePath, Dictionary<string, string> propertiesMap, ICollection<RdProjectConfiguration> projectConfigurations)
    {
      var projectConfigurationList = new List<RdCalculatePropertiesConfiguration>();

      foreach (var configuration in projectConfigurations)
      {
        // Unloading and clearing caches before each load makes LoadProject evaluate afresh with
        // the new global properties instead of reusing a project loaded earlier in this call.
        projectCollection.UnloadAllProjects();
        buildManager.ResetCaches();

        // The copy ignores case, so a caller's "configuration" key is overwritten below rather
        // than kept beside it. Example: a caller's configuration=Debug becomes
        // Configuration=Release and Platform=x64 for the Release|x64 entry.
        var newProperties = new Dictionary<string, string>(propertiesMap, System.StringComparer.OrdinalIgnoreCase);
        newProperties["Configuration"] = configuration.Configuration;
        newProperties["Platform"] = configuration.Platform;

        var project = projectCollection.LoadProject(projectFilePath.FullPath, newProperties, toolsVersion: null);

        var projectInstance = buildManager.GetProjectInstanceForBuild(project);

        var projectProperties = Bindings.BindProperties(project.Properties, projectInstance.Properties);
        projectConfigurationList.Add(new RdCalculatePropertiesConfiguration(configuration, projectProperties));
      }

      return projectConfigurationList;
    }
  }
}
