/*
 * Keeps a registry of MSBuild projects keyed by RdProjectId. Each id maps to its file path and to
 * its currently loaded Project, and the class serves load, evaluate, build and edit requests
 * against them. RegisterProject must come first so the path and an empty project slot exist.
 * LoadOrReload then evaluates the file in the shared ProjectCollection, builds the requested
 * targets once per target framework when the project multi-targets, and stores the evaluated
 * project. The editing methods read that stored project and change its XML in place, so they need
 * a prior successful load. Load failures come back as a result carrying one error instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.Build.Exceptions;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectsManager
  {
    /// <summary>
    /// Shared collection that every Load evaluates into; the logger registered on it forwards
    /// evaluation messages to LoggerService.RedirectingLogger.
    /// </summary>
    protected readonly ProjectCollection ProjectCollection;
    /// <summary>
    /// Creates project instances and runs target builds; Unload resets its caches so cached state
    /// from an unloaded project does not carry into later builds.
    /// </summary>
    protected BuildManager BuildManager;

    public const string TargetFrameworksProperty = "TargetFrameworks";
    public const string TargetFrameworkProperty = "TargetFramework";


    /// <summary>
    /// Both dictionaries hold the same keys: RegisterProject adds to both and UnregisterProject
    /// removes from both. A null value in myProjects means the id is registered but not currently
    /// loaded.
    /// </summary>
    private readonly Dictionary<RdProjectId, MsBuildPath> myProjectPaths = new Dictionary<RdProjectId, MsBuildPath>();
    private readonly Dictionary<RdProjectId, Project> myProjects = new Dictionary<RdProjectId, Project>();

    public ProjectsManager(IProjectCollectionFactory projectCollectionFactory)
    {
      BuildManager = new BuildManager();
      ProjectCollection = projectCollectionFactory.Create();
      ProjectCollection.RegisterLogger(LoggerService.RedirectingLogger);
    }

    public MsBuildPath GetProjectLocation(RdProjectId projectId)
    {
      // Throws KeyNotFoundException for an id that was never registered.
      return myProjectPaths[projectId];
    }

    public void RegisterProject(RdProjectId projectId, MsBuildPath projectPath)
    {
      // Dictionary.Add throws ArgumentException on a duplicate id, and since both dictionaries
      // share keys, it fails on the first Add before either dictionary changes.
      myProjectPaths.Add(projectId, projectPath);
      myProjects.Add(projectId, null);
    }

    public void UnregisterProject(RdProjectId projectId)
    {
      myProjectPaths.Remove(projectId);
      myProjects.Remove(projectId);
    }

    public Project Load(MsBuildPath location, Dictionary<string, string> properties)
    {
      // Only .shproj files load with IgnoreMissingImports, so a missing import does not fail their
      // evaluation; every other extension uses the default settings.
      var projectLoadSettings = location.ExtensionWithDot == ".shproj"
        ? ProjectLoadSettings.IgnoreMissingImports
        : ProjectLoadSettings.Default;

      // We should have loaded projects before setting up connection
      // It might happen after reloading single project several time
      var loadedProjects = ProjectCollection.GetLoadedProjects(location.FullPath).ToList();
      if (loadedProjects.Any())
      {
        LoggingHelper.Logger.Warn("Project '{0}' has already been loaded yo ProjectCollection, unload it before...", location.FullPath);
        foreach (var project in loadedProjects)
          ProjectCollection.UnloadProject(project);
      }

      // A null tools version lets MSBuild choose its default; the new project joins the shared
      // collection with the given global properties.
      return new Project(location.FullPath, properties, null, ProjectCollection, projectLoadSettings);
    }

    private void Unload(Project project)
    {
      // Steps run in this order: detach the XML from the collection, clear internal structures,
      // then reset the build manager's caches.
      ProjectCollection.TryUnloadProject(project.Xml);
      InternalUtil.ClearInternalStructures(project);
      BuildManager.ResetCaches();
    }

    public void AddImport(RdProjectId id, RdAddImportContext context)
    {
      var msBuildProject = myProjects[id];
      var projectRootElement = msBuildProject.Xml;
      // The import is created unattached and only enters the file through Prepend or Append below;
      // Condition and Label stay unset when the context gives null.
      var importElement = projectRootElement.CreateImportElement(context.Project);
      if (context.Condition != null)
        importElement.Condition = context.Condition;
      if (context.Label != null)
        importElement.Label = context.Label;
      switch (context.Location)
      {
        case RdAddImportLocation.Top:
          projectRootElement.PrependChild(importElement);
          break;
        case RdAddImportLocation.Bottom:
          projectRootElement.AppendChild(importElement);
          break;
        default:
          // Any other location value throws before the element is attached, leaving the file
          // unchanged.
          throw new ArgumentOutOfRangeException();
      }
    }

    public void RemoveImport(RdProjectId id, RdProjectImportId importId)
    {
      var msBuildProject = myProjects[id];
      var projectRootElement = msBuildProject.Xml;
      // Matches are gathered first and removed in a second pass, so the Imports sequence is not
      // changed while it is being enumerated. Every import whose Project text equals
      // importId.Project by exact ordinal comparison is removed, including duplicates.
      var toRemoveItems = new List<ProjectImportElement>();
      foreach (var projectImportElement in projectRootElement.Imports)
      {
        if (projectImportElement.Project == importId.Project)
          toRemoveItems.Add(projectImportElement);
      }
      foreach (var toRemoveItem in toRemoveItems)
        projectRootElement.RemoveChild(toRemoveItem);
    }

    public RdProjectItemId AddItem(RdProjectId id, RdProjectItemId itemId, [CanBeNull] string condition, Dictionary<string, string> metadata)
    {
      // The edit logic lives in the action; this method only looks up the stored project and
      // returns the item id the action produces.
      var msBuildProject = myProjects[id];
      var action = new AddProjectItemAction(msBuildProject, itemId, condition, metadata);
      return action.Execute();
    }

    public RdProjectItemId UpdateItem(RdProjectId id, RdProjectItemId itemId, string itemType, string unevaluatedInclude, Dictionary<string, string> metadata=null)
    {
      var msBuildProject = myProjects[id];
      var action = new UpdateProjectItemAction(msBuildProject, itemId, itemType, unevaluatedInclude, metadata);
      return action.Execute();
    }

    public void RemoveItem(RdProjectId id, RdProjectItemId itemId)
    {
      var msBuildProject = myProjects[id];
      var action = new RemoveProjectItemAction(msBuildProject, itemId);
      action.Execute();
    }

    public void SaveProperties(RdProjectId id, RdSavePropertiesContext context)
    {
      var msBuildProject = myProjects[id];
      foreach (var item in context.Properties)
      {
        LoggingHelper.Logger.Verbose("Set property value {0}={1}", item.Name, item.NewValue);
        // A property without a configuration is set on the project as a whole. Otherwise it goes
        // into the first PropertyGroup whose condition matches the configuration and platform.
        if (item.Configuration == null)
        {
          msBuildProject.SetProperty(item.Name, item.NewValue);
        }
        else
        {
          var propertyGroup = msBuildProject.Xml.PropertyGroups.FirstOrDefault(x => x.Condition != null
                                                                                    && MsBuildEditProjectPropertiesHost.Matches(x.Condition, item.Configuration.Platform, item.Configuration.Configuration));
          // If no conditioned group matches, the property is not written anywhere.
          propertyGroup?.SetProperty(item.Name, item.NewValue);
        }
      }
    }

    public RdProjectLoadResult LoadOrReload(RdProjectId id, RdProjectLoadContext projectContext)
    {
      // The incoming context and the outgoing result both pass through LoggingHelper.Log, and the
      // values it returns are the ones used.
      var result = LoadOrReloadInternal(id, LoggingHelper.Log(projectContext));
      return LoggingHelper.Log(result);
    }

    private RdProjectLoadResult LoadOrReloadInternal(RdProjectId id, RdProjectLoadContext projectContext)
    {
      // Declared outside the try so the catch blocks can unload a project that loaded before the
      // failure.
      Project project = null;
      try
      {
        var location = myProjectPaths[id];

        var oldProject = myProjects[id];
        // Any earlier project for this id is unloaded and its slot cleared before loading. A
        // failure later on therefore leaves the id unloaded instead of pointing at the old
        // project.
        if (oldProject != null)
        {
          LoggingHelper.Logger.Info("Unload existing project...");
          Unload(oldProject);
          myProjects[id] = null;
        }

        // ToDictionary throws on duplicate property names; that exception is caught below and
        // returned as a load error.
        var properties = projectContext.Properties.ToDictionary(x => x.Name, x => x.Value);

        LoggingHelper.Logger.Info("Load project '{0}'...", location.NameWithoutExtension);
        project = Load(location, properties);
        // The project evaluated with only the caller's properties is the one stored, and later
        // edits act on it.
        myProjects[id] = project;

        // Project-level properties are bound once from this evaluation, independent of any target
        // framework.
        var rdProjectsProperties = Bindings.Bind(project);

        var projects = new List<RdProject>();

        // if project has property TargetFrameworks and we don't set TargetFramework property externally
        // it should be loaded per every target framework
        var multipleTargetFrameworks = GetMultipleTargetFrameworks(project);
        // Example: TargetFrameworks "net6.0;net7.0" gives two entries, so each is loaded
        // separately. A single entry "net6.0" multi-targets only when TargetFramework itself is
        // undefined. A caller-supplied TargetFramework turns it off in every case.
        bool multiTargeting = !properties.ContainsKey(TargetFrameworkProperty) 
                              && (multipleTargetFrameworks.Length > 1 || multipleTargetFrameworks.Length == 1 && project.GetProperty(TargetFrameworkProperty) == null);

        if (multiTargeting)
        {
          foreach (var targetFramework in multipleTargetFrameworks)
          {
            // The same properties dictionary is overwritten on each pass, so each Load sees
            // exactly one TargetFramework.
            properties[TargetFrameworkProperty] = targetFramework;
            LoggingHelper.Logger.Info("Reload project '{0}' with framework {1}...", location.NameWithoutExtension, targetFramework);
            // Load first unloads every project from this path that is already in the collection,
            // including the one stored in myProjects and the previous framework's project.
            var projectOfCurrentTargetFramework = Load(location, properties);
            LoggingHelper.Logger.Info("Load project instance '{0}' with framework {1}...", location.NameWithoutExtension, targetFramework);
            var projectInstance = LoadProjectInstance(projectOfCurrentTargetFramework, location, properties);
            var targetErrors = new List<RdLoadError>();
            var targetWarnings = new List<RdLoadError>();
            var resultsByTarget = new Dictionary<string, ITaskItem[]>();

            // Errors, warnings and target items are collected in fresh lists for each framework
            // and bound into that framework's RdProject.
            BuildTargets(projectContext.Targets, projectOfCurrentTargetFramework, projectInstance, targetErrors, targetWarnings, resultsByTarget);
            var rdProject = Bindings.Bind(projectOfCurrentTargetFramework, projectInstance, targetErrors, targetWarnings, resultsByTarget);
            projects.Add(rdProject);
          }
        }
        else
        {
          LoggingHelper.Logger.Info("Load project instance '{0}'...", location.NameWithoutExtension);
          var projectInstance = LoadProjectInstance(project, location, properties);
          var targetErrors = new List<RdLoadError>();
          var targetWarnings = new List<RdLoadError>();
          var resultsByTarget = new Dictionary<string, ITaskItem[]>();

          BuildTargets(projectContext.Targets, project, projectInstance, targetErrors, targetWarnings, resultsByTarget);
          var rdProject = Bindings.Bind(project, projectInstance, targetErrors, targetWarnings, resultsByTarget);
          projects.Add(rdProject);
        }

        // On success the load error is null, and there is one RdProject per framework, or one in
        // total.
        return new RdProjectLoadResult(projects, rdProjectsProperties, null);
      }
      catch (InvalidProjectFileException e)
      {
        // Each catch clears the id's slot, so after any failure the id is registered but unloaded.
        Cleanup(id, project, e);
        // Example: a message with LineNumber 12 and ColumnNumber 5 becomes "<message> at (12:5)".
        var error = $"{e.Message} at ({e.LineNumber}:{e.ColumnNumber})";
        return CreateRdProjectLoadResultFromError(error);
      }
      catch (PathTooLongException e)
      {
        Cleanup(id, project, e);
        var error = "Path to project file or project components is too long";
        return CreateRdProjectLoadResultFromError(error);
      }
      catch (Exception e)
      {
        Cleanup(id, project, e);
        return CreateRdProjectLoadResultFromError(e.Message);
      }
    }

    private void BuildTargets(
        List<string> contextTargets,
        Project project,
        ProjectInstance projectInstance,
        List<RdLoadError> targetErrors,
        List<RdLoadError> targetWarnings,
        Dictionary<string, ITaskItem[]> resultsByTarget)
    {
      // Requested targets the project does not define are dropped. If none remain, nothing is
      // built and the output collections stay untouched.
      var contextTargetsAvailable = contextTargets
        .Where(x => project.Targets.ContainsKey(x))
        .ToArray();

      if (contextTargetsAvailable.IsEmpty())
        return;

      LoggingHelper.Logger.Info("Build targets [{0}]...", contextTargetsAvailable.AggregateString(","));

      Exception ex = null;
      // A fresh logger per call keeps the errors of one build apart from the next.
      var projectsManagerLogger = new ProjectsManagerLogger();
      try
      {

        LoggingHelper.Logger.Info("Run build targets...");
        var loggers = new Microsoft.Build.Framework.ILogger[] { projectsManagerLogger, LoggerService.RedirectingLogger };
        // Both loggers receive build events; projectsManagerLogger records errors and warnings
        // along with the target and task that raised them.
        var buildResult =
            BuildManager.Build(new BuildParameters { Loggers = loggers }, new BuildRequestData(projectInstance, contextTargetsAvailable));
        LoggingHelper.Logger.Info("Build targets was finished");
        foreach (var result in buildResult.ResultsByTarget)
        {
          // Only each target's items are kept, and a repeated target name overwrites the earlier
          // entry.
          resultsByTarget[result.Key] = result.Value.Items;
        }
      }
      catch (Exception e)
      {
        ex = e;
        LoggingHelper.Logger.Error(e);
      }

      // Errors logged before an exception are still kept; the exception itself is appended last as
      // an error without file or position.
      targetErrors.AddRange(projectsManagerLogger.BuildErrors);
      targetWarnings.AddRange(projectsManagerLogger.BuildWarnings);

      if (ex != null)
      {
        var error = new RdLoadError(ex.Message, null, null, null, 0, 0);
        targetErrors.Add(error);
      }
    }

    private string[] GetMultipleTargetFrameworks(Project project)
    {
      // GetPropertyValue yields an empty string for an undefined property, which leads to the
      // empty array below.
      var targetFrameworksPropertyValue = project.GetPropertyValue(TargetFrameworksProperty);
      if (!targetFrameworksPropertyValue.IsNullOrEmpty())
      {
        // Splits on both ';' and ','. Entries are trimmed and empty entries are dropped, so
        // "net6.0; ;net7.0;" yields two frameworks.
        return targetFrameworksPropertyValue.Split(';', ',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
      }

      return new string[0];
    }


    private RdProjectLoadResult CreateRdProjectLoadResultFromError(string error)
    {
      // The result has no projects and null properties, only this single error.
      var rdLoadError = new RdLoadError(error, null, null, null, 0, 0);
      var projects = new List<RdProject>();
      return new RdProjectLoadResult(projects, null, rdLoadError);
    }

    private void Cleanup(RdProjectId id, [CanBeNull] Project project, Exception ex)
    {
      // The slot is cleared before unloading, so the id never keeps a project whose load failed
      // partway.
      myProjects[id] = null;
      LoggingHelper.Logger.Error(ex);
      if (project != null)
      {
        // Unload failures are swallowed so the original error still becomes the returned result.
        try
        {
          ProjectCollection.UnloadProject(project);
        }
        catch (Exception)
        {
          // ignored
        }
      }
    }

    public ProjectInstance LoadProjectInstance(Project project, MsBuildPath location, Dictionary<string, string> properties)
    {
      var projectInstance = BuildManager.GetProjectInstanceForBuild(project);

      // Mono 4.8.0's MSBuild 15 leaves OutDir without the configuration, so the debug symbols'
      // output path is set again from OutDir and the intermediate file's name.
      if (!PlatformUtil.IsRunningUnderWindows &&
        projectInstance.ToolsVersion == "15.0" &&
        PlatformUtil.CurrentMonoVersion != null &&
        PlatformUtil.CurrentMonoVersion.Major == 4 &&
        PlatformUtil.CurrentMonoVersion.Minor == 8 &&
        PlatformUtil.CurrentMonoVersion.Build == 0)
      {
        // Trailing '/' and leading or trailing '\' characters are stripped from OutDir before the
        // empty check and the combine.
        var outDirPath = new MsBuildPath(projectInstance.GetPropertyValue("OutDir").TrimEnd('/').Trim('\\'));
        var debugSymbolsIntermediatePathItem = projectInstance.GetItems("_DebugSymbolsIntermediatePath").FirstOrDefault();
        var debugSymbolsOutputPathItem = projectInstance.GetItems("_DebugSymbolsOutputPath").FirstOrDefault();
        if (debugSymbolsIntermediatePathItem != null && debugSymbolsOutputPathItem != null && !outDirPath.IsEmpty)
        {
          LoggingHelper.Logger.Info("Current mono runtime version: {0}", PlatformUtil.CurrentMonoVersion);
          var debugSymbolsIntermediatePathPath = new MsBuildPath(debugSymbolsIntermediatePathItem.EvaluatedInclude);
          if (!debugSymbolsIntermediatePathPath.IsEmpty)
          {
            // Example: OutDir "bin/Debug/" and intermediate path "obj/Debug/App.pdb" give
            // "bin/Debug/App.pdb" once separators are normalized.
            debugSymbolsOutputPathItem.EvaluatedInclude =
              MsBuildPathUtils.NormalizeSeparators(outDirPath.Combine(debugSymbolsIntermediatePathPath.Name));
            LoggingHelper.Logger.Info("Patched _DebugSymbolsOutputPath {0}", debugSymbolsOutputPathItem.EvaluatedInclude);
          }
        }
      }

      return projectInstance;
    }

    public ICollection<RdProjectProperty> EvaluateProjectProperties(string projectFilePath, Dictionary<string, string> properties)
    {
      // Loads the file directly, outside the registry: the project is not stored in myProjects,
      // and any error yields an empty list instead of an exception.
      try
      {
        LoggingHelper.Logger.Info("Evaluate project properties '{0}'...", new[] { projectFilePath });
        var location = new MsBuildPath(projectFilePath);
        var loadedProject = Load(location, properties);

        var projectInstance = LoadProjectInstance(loadedProject, location, properties);

        // Binds the evaluated properties together with the instance properties.
        return Bindings.BindProperties(loadedProject.Properties, projectInstance.Properties);
      }
      catch (Exception e)
      {
        LoggingHelper.Logger.Error(e);
      }

      return EmptyList<RdProjectProperty>.InstanceList;
    }

    public ICollection<ProjectItem> GetItems(RdProjectId id)
    {
      // Needs a loaded project; for a registered but unloaded id this entry is null.
      return myProjects[id].Items;
    }

    public RdProjectFileContent GetProjectFile(RdProjectId id)
    {
      var project = myProjects[id];
      return new RdProjectFileContent(project.FullPath, GetProjectFile(project.Xml));
    }

    public RdProjectFileContent GetProjectFile(RdProjectId id, string importProject)
    {
      var project = myProjects[id];
      // Single throws unless exactly one import matches, either by the import element's Project
      // text or by the imported file's full path.
      var importedProject = project.Imports.Single(x => x.ImportingElement.Project == importProject || x.ImportedProject.FullPath == importProject);
      return new RdProjectFileContent(importedProject.ImportedProject.FullPath, GetProjectFile(importedProject.ImportedProject));
    }

    public static string GetProjectFile(ProjectRootElement element)
    {
      // The element is written with its own encoding, and the bytes are decoded with that same
      // encoding, so the text round-trips.
      var encoding = element.Encoding;
      using (var memoryStream = new System.IO.MemoryStream())
      {
        using (var streamWriter = new System.IO.StreamWriter(memoryStream, encoding))
        {
          element.Save(streamWriter);
          var text = encoding.GetString(memoryStream.ToArray());

          // If we are saving with utf-8 encoding, then we might have prepender unicode headers
          var bom = encoding.GetString(encoding.GetPreamble());
          // The preamble text is removed only when it is at the very start.
          if (text.StartsWith(bom))
            text = text.Remove(0, bom.Length);

          return text;
        }
      }
    }

    /// <summary>
    /// Keeps the id's registration and path. For an id already unloaded, it only logs.
    /// </summary>
    public void Unload(RdProjectId id)
    {
      var location = myProjectPaths[id];
      var project = myProjects[id];
      if (project != null)
      {
        LoggingHelper.Logger.Info("Unload existing project '{0}'...", location.NameWithoutExtension);
        Unload(project);
        myProjects[id] = null;
      }
      else
      {
        LoggingHelper.Logger.Info("Skip unload existing project, project not found...");
      }
    }

    public void EnsureIncluded(RdProjectId id, RdProjectItemId itemId)
    {
      var msBuildProject = myProjects[id];
      var action = new EnsureIncludedItemAction(msBuildProject, itemId);
      action.Execute();
    }

    public void EnsureExcluded(RdProjectId id, RdProjectItemId itemId)
    {
      var msBuildProject = myProjects[id];
      var action = new EnsureExcludedItemAction(msBuildProject, itemId);
      action.Execute();
    }

    public void ModifyConfigurations(RdProjectId id, RdModifyConfigurationsContext context)
    {
      var msBuildProject = myProjects[id];
      // Like the other edit methods, this needs the project loaded and changes it in memory only;
      // nothing here saves the file.
      var action = new ModifyConfigurationsAction(msBuildProject, context);
      action.Execute();
    }
  }
}
