/*
 * Keeps a registry of MSBuild projects keyed by RdProjectId, loads them into one shared
 * ProjectCollection, builds requested targets and edits their XML on request. RegisterProject must
 * come first: it stores the path and a null project slot. LoadOrReload fills that slot, and the
 * import, item, property and file-content methods read it, so they expect a project that has been
 * loaded. For multi-targeted projects, LoadOrReload also loads one extra Project per framework,
 * builds targets on each one and binds every result into its own RdProject model. Any failure
 * becomes an error result, and Cleanup resets the slot to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Exceptions;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectsManager
  {
    public const string TargetFrameworksProperty = "TargetFrameworks";
    public const string TargetFrameworkProperty = "TargetFramework";

    /// <summary>
    /// Created by the injected factory with the redirecting logger attached; every Load puts its
    /// Project here, which is why Load first evicts earlier copies of the same path.
    /// </summary>
    protected readonly ProjectCollection ProjectCollection;
    /// <summary>
    /// Supplies project instances and runs target builds; Unload resets its caches so later builds
    /// do not reuse state from an unloaded project.
    /// </summary>
    protected BuildManager BuildManager;

    /// <summary>
    /// Path for each registered id; it stays until UnregisterProject, so a project can be unloaded
    /// and reloaded without registering again.
    /// </summary>
    private readonly Dictionary<RdProjectId, MsBuildPath> myProjectPaths = new Dictionary<RdProjectId, MsBuildPath>();
    /// <summary>
    /// Has the same keys as myProjectPaths; the value is null before the first load, after Unload
    /// and after a failed load.
    /// </summary>
    private readonly Dictionary<RdProjectId, Project> myProjects = new Dictionary<RdProjectId, Project>();

    public ProjectsManager([NotNull] IProjectCollectionFactory projectCollectionFactory)
    {
      BuildManager = new BuildManager();
      ProjectCollection = projectCollectionFactory.Create();
      ProjectCollection.RegisterLogger(LoggerService.RedirectingLogger);
    }
    
    public MsBuildPath GetProjectLocation([NotNull] RdProjectId projectId)
    {
      return myProjectPaths[projectId];
    }
    
    /// <summary>
    /// Dictionary.Add throws ArgumentException for an id that is already registered, so registering
    /// the same id again needs UnregisterProject first.
    /// </summary>
    public void RegisterProject([NotNull] RdProjectId projectId, [NotNull] MsBuildPath projectPath)
    {
      myProjectPaths.Add(projectId, projectPath);
      myProjects.Add(projectId, null);
    }
    
    public void UnregisterProject([NotNull] RdProjectId projectId)
    {
      myProjectPaths.Remove(projectId);
      myProjects.Remove(projectId);
    }

    /// <summary>
    /// Shared projects (.shproj) are evaluated with IgnoreMissingImports so that a missing import
    /// does not fail the load. Before a new Project is created, every project already loaded for
    /// the same full path is unloaded from the collection.
    /// </summary>
    public Project Load([NotNull] MsBuildPath location, Dictionary<string, string> properties)
    {
      ProjectLoadSettings loadSettings = location.ExtensionWithDot == ".shproj" ? ProjectLoadSettings.IgnoreMissingImports : ProjectLoadSettings.Default;

      List<Project> loadedProjects = ProjectCollection.GetLoadedProjects(location.FullPath).ToList();
      if (loadedProjects.Any())
      {
        ILoggerEx.Warn(LoggingHelper.Logger, "Project '{0}' has already been loaded yo ProjectCollection, unload it before...", location.FullPath);

        foreach (var loadedProject in loadedProjects)
          ProjectCollection.UnloadProject(loadedProject);
      }

      return new Project(location.FullPath, properties, null, ProjectCollection, loadSettings);
    }

    /// <summary>
    /// Runs in this order: drop the XML root from the collection, clear internal structures, then
    /// reset build caches, so the next load starts fresh.
    /// </summary>
    private void Unload([NotNull] Project project)
    {
      ProjectCollection.TryUnloadProject(project.Xml);
      InternalUtil.ClearInternalStructures(project);
      BuildManager.ResetCaches();
    }
    
    /// <summary>
    /// Edits only the in-memory XML of the loaded project; nothing is saved to disk here.
    /// </summary>
    public void AddImport([NotNull] RdProjectId id, [NotNull] RdAddImportContext context)
    {
      ProjectRootElement xml = myProjects[id].Xml;
      ProjectImportElement import = xml.CreateImportElement(context.Project);
        
      // Condition and Label are set only when given, so null leaves the attributes absent rather
      // than empty.
      if (context.Condition != null)
        import.Condition = context.Condition;
        
      if (context.Label != null)
        import.Label = context.Label;
        
      switch (context.Location)
      {
        case RdAddImportLocation.Top:
          xml.PrependChild(import);
          break;
        
        case RdAddImportLocation.Bottom:
          xml.AppendChild(import);
          break;
        
        // Any location other than Top or Bottom is rejected.
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
    
    public void RemoveImport([NotNull] RdProjectId id, [NotNull] RdProjectImportId importId)
    {
      ProjectRootElement xml = myProjects[id].Xml;
      // Matches are collected first because removing children while enumerating xml.Imports would
      // change the sequence being iterated. Every import whose Project text equals the id is
      // removed; none matching is a no-op.
      var toRemove = new List<ProjectImportElement>();
      foreach (ProjectImportElement import in xml.Imports)
      {
        if (import.Project == importId.Project)
          toRemove.Add(import);
      }

      foreach (ProjectImportElement e in toRemove)
        xml.RemoveChild(e);
    }
    
    /// <summary>
    /// The item methods below hand the loaded project to an action object and return its result.
    /// </summary>
    public RdProjectItemId AddItem([NotNull] RdProjectId id, [NotNull] RdProjectItemId itemId, string condition, Dictionary<string, string> metadata)
    {
      Project project = myProjects[id];
      var action = new AddProjectItemAction(project, itemId, condition, metadata);
      return action.Execute();
    }

    public RdProjectItemId UpdateItem([NotNull] RdProjectId id, [NotNull] RdProjectItemId itemId,
      [NotNull] string itemType, [NotNull] string unevaluatedInclude, [CanBeNull] Dictionary<string, string> metadata = null)
    {
      Project project = myProjects[id];
      var action = new UpdateProjectItemAction(project, itemId, itemType, unevaluatedInclude, metadata);
      return action.Execute();
    }
    
    public void RemoveItem([NotNull] RdProjectId id, [NotNull] RdProjectItemId itemId)
    {
      Project project = myProjects[id];
      var action = new RemoveProjectItemAction(project, itemId);
      action.Execute();
    }

    public void SaveProperties([NotNull] RdProjectId id, [NotNull] RdSavePropertiesContext context)
    {
      Project project = myProjects[id];

      foreach (var item in context.Properties)
      {
        ILoggerEx.Verbose(LoggingHelper.Logger, "Set property value {0}={1}", item.Name, item.NewValue);
        // A property with no configuration is set on the project as a whole.
        if (item.Configuration == null)
        {
          project.SetProperty(item.Name, item.NewValue);
          continue;
        }

        // With a configuration, only the first conditional PropertyGroup that matches its platform
        // and configuration is changed; if none matches, the property is skipped without error.
        var propertyGroup = project.Xml.PropertyGroups.FirstOrDefault(x => x.Condition != null && MsBuildEditProjectPropertiesHost.Matches(x.Condition, item.Configuration.Platform, item.Configuration.Configuration));
        propertyGroup?.SetProperty(item.Name, item.NewValue);
      }
    }

    [NotNull]
    public RdProjectLoadResult LoadOrReload([NotNull] RdProjectId id, [NotNull] RdProjectLoadContext projectContext)
    {
      // Both the incoming context and the outgoing result pass through LoggingHelper.Log around
      // the real work.
      return LoggingHelper.Log(LoadOrReloadInternal(id, LoggingHelper.Log(projectContext)));
    }
    
    [NotNull]
    private RdProjectLoadResult LoadOrReloadInternal([NotNull] RdProjectId id, [NotNull] RdProjectLoadContext projectContext)
    {
      Project project = null;
      try
      {
        // An unregistered id throws here, and the general catch below turns that into an error
        // result.
        MsBuildPath location = myProjectPaths[id];
        
        Project oldProject = myProjects[id];
        // Any earlier load is released before reloading, so repeated calls do not pile up projects
        // in the collection.
        if (oldProject != null)
        {
          ILoggerEx.Info(LoggingHelper.Logger, "Unload existing project...");
          Unload(oldProject);
          myProjects[id] = null;
        }
        
        // ToDictionary throws on duplicate property names, which also ends as an error result.
        Dictionary<string, string> properties = projectContext.Properties.ToDictionary(x => x.Name, x => x.Value);
        ILoggerEx.Info(LoggingHelper.Logger, "Load project '{0}'...", location.NameWithoutExtension);
        project = Load(location, properties);
        myProjects[id] = project;
        
        // The description model comes from the main project, which is evaluated without a forced
        // framework.
        RdProjectDescription model = Bindings.Bind(project);
        
        var submodels = new List<RdProject>();

        string[] frameworks = GetMultipleTargetFrameworks(project);
        // Example: TargetFrameworks "net472;netstandard2.0" gives two frameworks, so per-framework
        // loading happens unless the caller passed TargetFramework. A single framework also counts
        // when the project defines no TargetFramework. If TargetFrameworks is empty, the array is
        // empty and the single-load branch runs.
        bool frameworkNotSet = !properties.ContainsKey(TargetFrameworkProperty) &&
                               (frameworks.Length > 1 || (frameworks.Length == 1 && project.GetProperty(TargetFrameworkProperty) == null));

        if (frameworkNotSet)
        {
          // Each Load below unloads every project with this path from the collection, including
          // the one stored in myProjects and the copies from earlier iterations.
          foreach (string framework in frameworks)
          {
            // The shared properties dictionary is overwritten on each pass, so each load sees
            // exactly one framework as a global property.
            properties[TargetFrameworkProperty] = framework;
            ILoggerEx.Info(LoggingHelper.Logger, "Reload project '{0}' with framework {1}...", location.NameWithoutExtension, framework);
            var perFrameworkProject = Load(location, properties);

            ILoggerEx.Info(LoggingHelper.Logger, "Load project instance '{0}' with framework {1}...", location.NameWithoutExtension, framework);
            // The per-framework projects are only bound into models here; they are never stored in
            // myProjects.
            ProjectInstance perFrameworkProjectInstance = LoadProjectInstance(perFrameworkProject, location, properties);

            var targetErrors = new List<RdLoadError>();
            var targetWarnings = new List<RdLoadError>();
            var resultsByTarget = new Dictionary<string, ITaskItem[]>();
            // BuildTargets records build failures in these lists instead of throwing, so one
            // framework's errors do not stop the others.
            BuildTargets(projectContext.Targets, perFrameworkProject, perFrameworkProjectInstance, targetErrors, targetWarnings, resultsByTarget);
            
            RdProject projectModel = Bindings.Bind(perFrameworkProject, perFrameworkProjectInstance, targetErrors, targetWarnings, resultsByTarget);
            submodels.Add(projectModel);
          }
        }
        else
        {
          ILoggerEx.Info(LoggingHelper.Logger, "Load project instance '{0}'...", location.NameWithoutExtension);
          ProjectInstance projectInstace = LoadProjectInstance(project, location, properties);

          var targetErrors = new List<RdLoadError>();
          var targetWarnings = new List<RdLoadError>();
          var resultsByTarget = new Dictionary<string, ITaskItem[]>();
          BuildTargets(projectContext.Targets, project, projectInstace, targetErrors, targetWarnings, resultsByTarget);

          RdProject projectModel = Bindings.Bind(project, projectInstace, targetErrors, targetWarnings, resultsByTarget);
          submodels.Add(projectModel);
        }

        // On success there is one submodel per framework, or exactly one, plus the main model and
        // no load error.
        return new RdProjectLoadResult(submodels, model, null);
      }
      catch (InvalidProjectFileException ex)
      {
        // project is still null if the failure happened before Load returned, and Cleanup then
        // skips the unload.
        Cleanup(id, project, ex);

        // The message is combined with the exception's line and column, giving text of the form
        // "message at (line:column)".
        string error = $"{ex.Message} at ({ex.LineNumber}:{ex.ColumnNumber})";
        return CreateRdProjectLoadResultFromError(error);
      }
      catch (PathTooLongException ex)
      {
        Cleanup(id, project, ex);

        const string error = "Path to project file or project components is too long";
        return CreateRdProjectLoadResultFromError(error);
      }
      catch (Exception ex)
      {
        Cleanup(id, project, ex);

        return CreateRdProjectLoadResultFromError(ex.Message);
      }
    }
    
    /// <summary>
    /// Only requested targets that the project defines are built; unknown names are dropped, and if
    /// none remain, nothing is built and the outputs stay empty.
    /// </summary>
    private void BuildTargets([NotNull] List<string> contextTargets,
      [NotNull] Project project, [NotNull] ProjectInstance projectInstance,
      [NotNull] List<RdLoadError> targetErrors, [NotNull] List<RdLoadError> targetWarnings,
      [NotNull] Dictionary<string, ITaskItem[]> resultsByTarget)
    {
      string[] targetsToBuild = contextTargets.Where(x => project.Targets.ContainsKey(x)).ToArray();
      if (targetsToBuild.IsEmpty())
        return;

      ILoggerEx.Info(LoggingHelper.Logger, "Build targets [{0}]...", targetsToBuild.AggregateString(","));

      Exception exception = null;

      // This logger collects build errors and warnings, which are copied out even when Build
      // throws.
      var projectManagerLogger = new ProjectsManagerLogger();
      try
      {
        ILoggerEx.Info(LoggingHelper.Logger, "Run build targets...");
        var logger = new Microsoft.Build.Framework.ILogger[] {projectManagerLogger, LoggerService.RedirectingLogger};
        var buildParameters = new BuildParameters {Loggers = logger};
        // The build runs synchronously with both loggers; the items each target produced are
        // stored under the target's name.
        BuildResult buildResult = BuildManager.Build(buildParameters, new BuildRequestData(projectInstance, targetsToBuild));
        ILoggerEx.Info(LoggingHelper.Logger, "Build targets was finished");

        foreach (var pair in buildResult.ResultsByTarget)
          resultsByTarget[pair.Key] = pair.Value.Items;
      }
      catch (Exception e)
      {
        exception = e;
        ILoggerEx.Error(LoggingHelper.Logger, e);
      }

      targetErrors.AddRange(projectManagerLogger.BuildErrors);
      targetWarnings.AddRange(projectManagerLogger.BuildWarnings);
 
      // The exception message is added after the logged build errors, so it appears last in
      // targetErrors.
      if (exception != null)
      {
        var error = new RdLoadError(exception.Message);
        targetErrors.Add(error);
      }
    }

    private string[] GetMultipleTargetFrameworks(Project project)
    {
      string s = project.GetPropertyValue(TargetFrameworksProperty);
      // Both ';' and ',' act as separators, and blank entries are dropped, so " net6.0; net472,,"
      // yields ["net6.0", "net472"].
      return !s.IsNullOrEmpty() ? s.Split(';', ',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray() : new string[0];
    }

    /// <summary>
    /// An error result has no submodels and no model, only the single load error.
    /// </summary>
    private RdProjectLoadResult CreateRdProjectLoadResultFromError([NotNull] string error)
    {
      var rdLoadError = new RdLoadError(error);
      return new RdProjectLoadResult(new List<RdProject>(), null, rdLoadError);
    }

    /// <summary>
    /// Clears the slot first so callers never see a half-loaded project, then logs the exception.
    /// </summary>
    private void Cleanup([NotNull] RdProjectId id, [CanBeNull] Project project, Exception ex)
    {
      myProjects[id] = null;
      ILoggerEx.Error(LoggingHelper.Logger, ex);
      
      if (project != null)
      {
        // Failures while unloading are swallowed, so the original load error is the one reported.
        try
        {
          ProjectCollection.UnloadProject(project);
        }
        catch
        {
          // ignored
        }
      }
    }

    public ProjectInstance LoadProjectInstance([NotNull] Project project, [NotNull] MsBuildPath location,
      Dictionary<string, string> properties)
    {
      ProjectInstance result = BuildManager.GetProjectInstanceForBuild(project);
      
      // http://rsdn.org/forum/csharp.mono/7059332.1
      // Both IBuildHostManager and IBuildServerManager do ProjectInstance.DeepCopy() to strip result value of 'OutDir' and
      // 'OutputPath'. Then do resultProjectInstance.GetPropertyValue('OutDir'). For all msbuild projects OutDir will have
      // value of 'bin\<Configuration>\' (the path to output dir). BUT, In case of mono and monoapi nuget package of v5.10
      // OutDir is just a 'bin\' without patched by configuration. So, lets fix here hardcoding the two properties from
      // https://developercommunity.visualstudio.com/content/problem/211953/output-directory-copy-to-output-directory-and-debu.html
      // DefaultSearchPaths, DebugSymbols, SatelliteIL, DebugSymbolsIntermediatePath, DebugSymbolsOutputPath.
      if (!PlatformUtil.IsRunningUnderWindows &&
        result.ToolsVersion == "15.0" &&
        PlatformUtil.CurrentMonoVersion != null &&
        PlatformUtil.CurrentMonoVersion.Major == 4 &&
        PlatformUtil.CurrentMonoVersion.Minor == 8 &&
        PlatformUtil.CurrentMonoVersion.Build == 0)
      {
        // Trailing '/' and surrounding '\' are trimmed, so "bin/" becomes "bin"; an OutDir that
        // trims to nothing leaves the patch unapplied.
        string outDir = result.GetPropertyValue("OutDir").TrimEnd('/');
        var outDirPath = new MsBuildPath(outDir.Trim('\\'));
      
        ProjectItemInstance debugSymbolsIntermediatePathItem = result.GetItems("_DebugSymbolsIntermediatePath").FirstOrDefault();
        ProjectItemInstance debugSymbolsOutputPathItem = result.GetItems("_DebugSymbolsOutputPath").FirstOrDefault();
        // The patch runs only when both debug-symbol items exist and OutDir is not empty.
        if (debugSymbolsIntermediatePathItem != null && debugSymbolsOutputPathItem != null && !outDirPath.IsEmpty)
        {
          ILoggerEx.Info(LoggingHelper.Logger, "Current mono runtime version: {0}", PlatformUtil.CurrentMonoVersion);
          ILoggerEx.Info(LoggingHelper.Logger, "Apply MSBuild hack for https://github.com/mono/msbuild/commit/9836044be2ca09a4df2405001b93372f092800ef");
          ILoggerEx.Info(LoggingHelper.Logger, "_DebugSymbolsIntermediatePath={0}", debugSymbolsIntermediatePathItem.EvaluatedInclude);
          ILoggerEx.Info(LoggingHelper.Logger, "_DebugSymbolsOutputPath {0}", debugSymbolsOutputPathItem.EvaluatedInclude);
          
          var debugSymbolsIntermediatePathPath = new MsBuildPath(debugSymbolsIntermediatePathItem.EvaluatedInclude);
          if (!debugSymbolsIntermediatePathPath.IsEmpty)
          {
            // The output path is rebuilt from OutDir combined with the Name of the intermediate
            // path, with separators normalized.
            debugSymbolsOutputPathItem.EvaluatedInclude =
              MsBuildPathUtils.NormalizeSeparators(outDirPath.Combine(debugSymbolsIntermediatePathPath.Name));
            ILoggerEx.Info(LoggingHelper.Logger, "Patched _DebugSymbolsOutputPath {0}", debugSymbolsOutputPathItem.EvaluatedInclude);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Loads by file path without registering an id, so myProjects is untouched; the Project stays
    /// in the collection until another Load of the same path.
    /// </summary>
    [NotNull]
    public ICollection<RdProjectProperty> EvaluateProjectProperties(string projectFilePath, Dictionary<string, string> properties)
    {
      try
      {
        ILoggerEx.Info(LoggingHelper.Logger, "Evaluate project properties '{0}'...", projectFilePath);
        var location = new MsBuildPath(projectFilePath);
        Project project = Load(location, properties);
        ProjectInstance projectInstance = LoadProjectInstance(project, location, properties);
        return Bindings.BindProperties(project.Properties, projectInstance.Properties);
      }
      catch (Exception ex)
      {
        ILoggerEx.Error(LoggingHelper.Logger, ex);
      }
      return EmptyList<RdProjectProperty>.InstanceList;
    }

    public ICollection<ProjectItem> GetItems(RdProjectId id)
    {
      return myProjects[id].Items;
    }

    public RdProjectFileContent GetProjectFile(RdProjectId id)
    {
      Project project = myProjects[id];
      return new RdProjectFileContent(project.FullPath, GetProjectFile(project.Xml));
    }
    
    /// <summary>
    /// Exactly one import must match, either by the importing element's Project text or by the
    /// imported file's full path; zero or several matches make Single throw.
    /// </summary>
    public RdProjectFileContent GetProjectFile(RdProjectId id, [NotNull] string importProject)
    {
      Project project = myProjects[id];
      var import = project.Imports.Single(x => x.ImportingElement.Project == importProject || x.ImportedProject.FullPath == importProject);
      return new RdProjectFileContent(import.ImportedProject.FullPath, GetProjectFile(import.ImportedProject));
    }

    /// <summary>
    /// Serializes the XML in the element's own encoding and decodes the bytes with that encoding
    /// again.
    /// </summary>
    public static string GetProjectFile([NotNull] ProjectRootElement element)
    {
      Encoding encoding = element.Encoding;
      using (var stream = new MemoryStream())
      {
        using (var writer = new StreamWriter(stream, encoding))
        {
          element.Save(writer);
          string fileContent = encoding.GetString(stream.ToArray());
          string preamble = encoding.GetString(encoding.GetPreamble());
          // A byte order mark written by the StreamWriter decodes to a leading preamble string,
          // which is stripped so the text starts with the XML itself.
          if (fileContent.StartsWith(preamble))
            fileContent = fileContent.Remove(0, preamble.Length);
          return fileContent;
        }
      }
    }

    /// <summary>
    /// Unlike UnregisterProject, the path stays registered, so LoadOrReload can load the project
    /// again later.
    /// </summary>
    public void Unload(RdProjectId id)
    {
      MsBuildPath projectPath = myProjectPaths[id];
      Project oldProject = myProjects[id];

      if (oldProject != null)
      {
        ILoggerEx.Info(LoggingHelper.Logger, "Unload existing project '{0}'...", projectPath.NameWithoutExtension);
        Unload(oldProject);
        myProjects[id] = null;
      }
      else
      {
        // Unloading an id that has no loaded project only logs this message.
        ILoggerEx.Info(LoggingHelper.Logger, "Skip unload existing project, project not found...");
      }
    }

    /// <summary>
    /// EnsureIncluded, EnsureExcluded and ModifyConfigurations pass the loaded project to their
    /// action objects and return nothing.
    /// </summary>
    public void EnsureIncluded(RdProjectId id, RdProjectItemId itemId)
    {
      Project project = myProjects[id];
      
      var action = new EnsureIncludedItemAction(project, itemId);
      action.Execute();
    }
    
    public void EnsureExcluded(RdProjectId id, RdProjectItemId itemId)
    {
      Project project = myProjects[id];
      
      var action = new EnsureExcludedItemAction(project, itemId);
      action.Execute();
    }

    public void ModifyConfigurations(RdProjectId id, RdModifyConfigurationsContext context)
    {
      Project project = myProjects[id];

      var action = new ModifyConfigurationsAction(project, context);
      action.Execute();
    }
  }
}
