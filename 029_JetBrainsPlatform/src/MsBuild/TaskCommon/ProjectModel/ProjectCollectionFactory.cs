/*
 * Creates the MSBuild ProjectCollection used for evaluation, configured from a ToolsetContext.
 * When the context asks for the default collection, a new one is returned untouched. Otherwise all
 * toolsets are removed and replaced by two. The first is a "15.0" toolset whose default-override
 * field is set by reflection to the context's tools version. The second is built from the
 * context's tools version and path plus a fixed set of framework, SDK and extension path
 * properties. When only one toolset ends up registered, its version becomes the collection's
 * default.
 */
using System.Linq;
using System.Reflection;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectCollectionFactory : IProjectCollectionFactory
  {
    private readonly ToolsetContext myToolsetContext;

    public ProjectCollectionFactory(ToolsetContext toolsetContext)
    {
      myToolsetContext = toolsetContext;
    }

    public ProjectCollection Create()
    {
      var logger = Logger.GetLogger("Core");
      var projectCollection = new ProjectCollection();
      if (myToolsetContext.UseDefaultProjectCollection)
        return projectCollection;

      projectCollection.RemoveAllToolsets();
      // A "15.0" toolset rooted at "/" with no build properties; it is added only if the
      // reflective write below succeeds.
      var toolset = new Toolset("15.0", @"/", projectCollection, null);
      try
      {
        // Writes a non-public member by name. If this throws InvalidOperationException, the error
        // is logged with the toolset type and its assembly location, and this toolset is skipped.
        toolset.SetDynamicFieldOrProperty("_defaultOverrideToolsVersion", myToolsetContext.ToolsVersion);
        projectCollection.AddToolset(toolset);
      }
      catch (System.InvalidOperationException e)
      {
        var toolsetType = toolset.GetType(); 
        logger.Error(e, "ProjectCollectionFactory couldn't set default toolset override for type: {0} from assembly: {1}",
          toolsetType.FullName, toolsetType.GetTypeInfo().Assembly.Location);
      }

      projectCollection.AddToolset(CreateToolset(myToolsetContext, projectCollection));

      // For example, when the reflective step failed, only the context's toolset is present and it
      // becomes the default.
      if (projectCollection.Toolsets.Count == 1)
        projectCollection.DefaultToolsVersion = projectCollection.Toolsets.First().ToolsVersion;

      return projectCollection;
    }

    private static Toolset CreateToolset(ToolsetContext toolsetContext, ProjectCollection projectCollection)
    {
      return new Toolset(toolsetContext.ToolsVersion, toolsetContext.ToolsPath,
        CreateBuildProperties(toolsetContext), projectCollection, null);
    }

    /// <summary>
    /// Values are copied from the context as they are, with no checks for empty or null paths.
    /// </summary>
    private static System.Collections.Generic.IDictionary<string, string> CreateBuildProperties(
      ToolsetContext toolsetContext)
    {
      var buildProperties = new System.Collections.Generic.Dictionary<string, string>();
      buildProperties["FrameworkSDKRoot"] = toolsetContext.FrameworkSDKRoot;
      buildProperties["MSBuildToolsRoot"] = toolsetContext.MsBuildToolsRoot;
      buildProperties["MSBuildFrameworkToolsPath"] = toolsetContext.MsBuildFrameworkToolsPath;
      buildProperties["MSBuildFrameworkToolsPath32"] = toolsetContext.MsBuildFrameworkToolsPath32;
      buildProperties["MSBuildRuntimeVersion"] = toolsetContext.MsBuildRuntimeVersion;
      buildProperties["SDK35ToolsPath"] = toolsetContext.Sdk35ToolsPath;
      buildProperties["SDK40ToolsPath"] = toolsetContext.Sdk40ToolsPath;
      buildProperties["MSBuildExtensionsPath"] = toolsetContext.MsBuildExtensionsPath;
      buildProperties["MSBuildExtensionsPath32"] = toolsetContext.MsBuildExtensionsPath32;
      buildProperties["MSBuildExtensionsPath64"] = toolsetContext.MsBuildExtensionsPath64;
      return buildProperties;
    }
  }
}
