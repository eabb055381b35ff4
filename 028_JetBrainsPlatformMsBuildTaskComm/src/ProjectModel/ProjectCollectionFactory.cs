/*
 * Creates the ProjectCollection that projects are evaluated in. When the context asks for the
 * default collection, it is returned unchanged. Otherwise all toolsets are removed, a "15.0"
 * toolset rooted at "/" is added once its default override tools version has been set by
 * reflection to the context's version, and then a toolset built from the context's version, path
 * and build properties is added. If only one toolset remains at the end, its version becomes the
 * collection's default.
 */
using System.Collections.Generic;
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
      // Returning here keeps the toolsets that MSBuild itself found.
      if (myToolsetContext.UseDefaultProjectCollection) return projectCollection;
      projectCollection.RemoveAllToolsets();

      var toolset = new Toolset("15.0", "/", projectCollection, null);

      try
      {
        // Forcing to pass passed tools version instead of default tools version that can be outdated.
        toolset.SetDynamicFieldOrProperty("_defaultOverrideToolsVersion", myToolsetContext.ToolsVersion);
        // This call sits inside the try, so if the reflective set throws, the "15.0" toolset is
        // never added and only the context toolset below is registered.
        projectCollection.AddToolset(toolset);
      }
      catch (System.InvalidOperationException e)
      {
        var type = toolset.GetType();
        // Logs the toolset's type and assembly location, then carries on without the override.
        logger.Error(e, "ProjectCollectionFactory couldn't set default toolset override for type: {0} from assembly: {1}", type.FullName, type.GetTypeInfo().Assembly.Location);
      }

      projectCollection.AddToolset(CreateToolset(myToolsetContext, projectCollection));

      // One toolset remains when the reflective step failed, or when the context's version is also
      // "15.0", because AddToolset replaces a toolset that has the same tools version.
      if (projectCollection.Toolsets.Count == 1)
      {
        projectCollection.DefaultToolsVersion = projectCollection.Toolsets.First().ToolsVersion;
      }

      return projectCollection;
    }

    private static Toolset CreateToolset(ToolsetContext toolsetContext, ProjectCollection projectCollection)
    {
      return new Toolset(toolsetContext.ToolsVersion, toolsetContext.ToolsPath, CreateBuildProperties(toolsetContext), projectCollection, null);
    }

    /// <summary>
    /// Maps ten fixed MSBuild property names to the context's values as given, with no checks for
    /// null or empty values.
    /// </summary>
    private static IDictionary<string, string> CreateBuildProperties(ToolsetContext toolsetContext)
    {
      var dictionary = new Dictionary<string, string>();
      dictionary["FrameworkSDKRoot"] = toolsetContext.FrameworkSDKRoot;
      dictionary["MSBuildToolsRoot"] = toolsetContext.MsBuildToolsRoot;
      dictionary["MSBuildFrameworkToolsPath"] = toolsetContext.MsBuildFrameworkToolsPath;
      dictionary["MSBuildFrameworkToolsPath32"] = toolsetContext.MsBuildFrameworkToolsPath32;
      dictionary["MSBuildRuntimeVersion"] = toolsetContext.MsBuildRuntimeVersion;
      dictionary["SDK35ToolsPath"] = toolsetContext.Sdk35ToolsPath;
      dictionary["SDK40ToolsPath"] = toolsetContext.Sdk40ToolsPath;
      dictionary["MSBuildExtensionsPath"] = toolsetContext.MsBuildExtensionsPath;
      dictionary["MSBuildExtensionsPath32"] = toolsetContext.MsBuildExtensionsPath32;
      dictionary["MSBuildExtensionsPath64"] = toolsetContext.MsBuildExtensionsPath64;
      return dictionary;
    }
  }
}
