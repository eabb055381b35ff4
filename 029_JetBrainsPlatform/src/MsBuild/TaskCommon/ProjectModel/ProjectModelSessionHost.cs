/*
 * Hosts a project-model protocol session. One ProjectCollectionFactory, built from the session's
 * toolset context, is shared by a ProjectsManager, a ProjectPropertiesCalculator and every
 * edit-properties host. For each project appearing in the session, the project's path is
 * registered with the manager under its id and unregistered when that project's lifetime ends.
 * Each protocol call is bound to a method that forwards to the manager or calculator with the id.
 * Handlers are installed through SetAndLogErrors with a shared logger. Whole-project property
 * evaluation catches every exception and answers with an empty set.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Properties;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectModelSessionHost : MsBuildSession
  {
    private readonly ProjectsManager myProjectsManager;
    private readonly ProjectPropertiesCalculator myProjectPropertiesCalculator;

    public ProjectModelSessionHost(Lifetime lifetime, ProjectModelSession protocolSession)
    {
      var projectCollectionFactory = new ProjectCollectionFactory(protocolSession.ToolsetContext); 
      myProjectsManager = new ProjectsManager(projectCollectionFactory);
      myProjectPropertiesCalculator = new ProjectPropertiesCalculator(projectCollectionFactory);

      // ForEachProject receives a separate lifetime for each project in the protocol map, which
      // scopes its registration.
      protocolSession.Projects.View(lifetime, ForEachProject);
      protocolSession.EvaluateProjectProperties.Set(EvaluateProjectProperties);
      // Runs only for non-null sessions. Each one gets its own host, and its project collection is
      // tied to that session's lifetime lt.
      protocolSession.EditPropertiesSession.ViewNotNull(lifetime, (lt, session) =>
      {
        var host = new MsBuildEditProjectPropertiesHost(projectCollectionFactory);
        host.HandleSession(lt, session, protocolSession.ToolsetContext);
      });
    }

    private void ForEachProject(Lifetime projectLifetime, RdProjectId id, Platform.MsBuildModel.Project project)
    {
      var logger = LoggingHelper.Logger;
      logger.Verbose("Get protocol project {0} '{1}'", id, project.ProjectPath);
      // Registration comes before the handlers below, so any call they receive can resolve the
      // project's path by id.
      myProjectsManager.RegisterProject(id, new MsBuildPath(project.ProjectPath));
      projectLifetime.AddAction(() =>
      {
        myProjectsManager.UnregisterProject(id);
      });

      project.LoadOrUpdate.SetAndLogErrors(projectContext => LoadOrUpdate(id, projectContext), logger);
      // Unload replies with the value it was given, unchanged.
      project.Unload.SetAndLogErrors(e => { Unload(id); return e; }, logger);
      project.GetItems.SetAndLogErrors(_ => GetItems(id), logger);
      project.GetProjectFile.SetAndLogErrors(context => GetProjectFile(id, context), logger);
      // Operations with no result reply with RdVoid.Instance so the caller still gets a completion
      // response.
      project.AddImport.SetAndLogErrors(context =>
      {
        AddImport(id, context);
        return RdVoid.Instance;
      }, logger);
      project.RemoveImport.SetAndLogErrors(context =>
      {
        RemoveImport(id, context);
        return RdVoid.Instance;
      }, logger);
      project.AddItem.SetAndLogErrors(context => AddItem(id, context), logger);
      project.UpdateItem.SetAndLogErrors(context => UpdateItem(id, context), logger);
      project.UpdateItemWithMetadata.SetAndLogErrors(context => UpdateItemWithMetadata(id, context), logger);
      project.RemoveItem.SetAndLogErrors(context =>
      {
        RemoveItem(id, context);
        return RdVoid.Instance;
      }, logger);
      project.EnsureIncluded.SetAndLogErrors(context =>
      {
        EnsureIncluded(id, context);
        return RdVoid.Instance;
      }, logger);
      project.EnsureExcluded.SetAndLogErrors(context =>
      {
        EnsureExcluded(id, context);
        return RdVoid.Instance;
      }, logger);
      project.CalculateProperties.SetAndLogErrors(context => CalculateProjectProperties(id, context), logger);
      project.SaveProperties.SetAndLogErrors(context =>
      {
        SaveProperties(id, context);
        return RdVoid.Instance;
      }, logger);
      project.ModifyConfigurations.SetAndLogErrors(context =>
      {
        ModifyConfigurations(id, context);
        return RdVoid.Instance;
      }, logger);
    }

    /// <summary>
    /// The path comes from the registry filled in ForEachProject; the calculation itself is done by
    /// the calculator, not the manager.
    /// </summary>
    private RdCalculatePropertiesResult CalculateProjectProperties(RdProjectId id,
      RdCalculatePropertiesContext context)
    {
      var path = myProjectsManager.GetProjectLocation(id);
      return myProjectPropertiesCalculator.Calculate(path, context);
    }

    private void ModifyConfigurations(RdProjectId id, RdModifyConfigurationsContext context)
    {
      myProjectsManager.ModifyConfigurations(id, context);
    }

    private void EnsureExcluded(RdProjectId id, RdProjectItemId itemId)
    {
      myProjectsManager.EnsureExcluded(id, itemId);
    }

    private void EnsureIncluded(RdProjectId id, RdProjectItemId itemId)
    {
      myProjectsManager.EnsureIncluded(id, itemId);
    }

    private void AddImport(RdProjectId id, RdAddImportContext context)
    {
      myProjectsManager.AddImport(id, context);
    }

    private void RemoveImport(RdProjectId id, RdProjectImportId importId)
    {
      myProjectsManager.RemoveImport(id, importId);
    }

    private RdProjectItemId AddItem(RdProjectId id, RdAddItemContext context)
    {
      // Only each metadata entry's evaluated value is passed. Duplicate metadata names make
      // ToDictionary throw.
      var dictionary = context.Metadata.ToDictionary(x => x.Name, x => x.EvaluatedValue);
      return myProjectsManager.AddItem(id, context.ItemId, context.Condition, dictionary);
    }

    private RdProjectItemId UpdateItem(RdProjectId id, RdUpdateItemContext context)
    {
      // Passing null metadata is what distinguishes this call from UpdateItemWithMetadata.
      return myProjectsManager.UpdateItem(id, context.ItemId, context.ItemType, context.UnevaluatedInclude, null);
    }

    private RdProjectItemId UpdateItemWithMetadata(RdProjectId id, RdUpdateItemWithMetadataContext context)
    {
      return myProjectsManager.UpdateItem(id, context.ItemId, context.ItemType, context.UnevaluatedInclude,
        context.Metadata.ToDictionary(x => x.Name, x => x.EvaluatedValue));
    }

    private void RemoveItem(RdProjectId id, RdRemoveItemContext context)
    {
      myProjectsManager.RemoveItem(id, context.ItemId);
    }

    private void SaveProperties(RdProjectId id, RdSavePropertiesContext context)
    {
      myProjectsManager.SaveProperties(id, context);
    }

    private RdGetProjectFileResult GetProjectFile(RdProjectId id, RdGetProjectFileContext context)
    {
      // Without an import project, the main project file is returned; otherwise the file of the
      // given import is returned.
      if (context.ImportProject == null) return new RdGetProjectFileResult(myProjectsManager.GetProjectFile(id));
      return new RdGetProjectFileResult(myProjectsManager.GetProjectFile(id, context.ImportProject.Project));
    }

    private GetItemsResult GetItems(RdProjectId id)
    {
      var projectItems = myProjectsManager.GetItems(id);
      // Items from the manager are converted to protocol form by Bindings.Bind before replying.
      return new GetItemsResult(Bindings.Bind(projectItems));
    }

    private RdProjectLoadResult LoadOrUpdate(RdProjectId id, RdProjectLoadContext projectContext)
    {
      return myProjectsManager.LoadOrReload(id, projectContext);
    }

    private void Unload(RdProjectId id)
    {
      myProjectsManager.Unload(id);
    }

    private ProjectPropertiesSet EvaluateProjectProperties(ProjectPropertiesRequest request)
    {
      System.Collections.Generic.Dictionary<string, string> dictionary;
      ICollection<RdProjectProperty> properties;
      ProjectPropertiesSet result;
      try
      {
        // Duplicate property names throw here, inside the try, so they also lead to an empty
        // result.
        dictionary = request.Properties.ToDictionary(x => x.Name, x => x.Value);
        properties = myProjectsManager.EvaluateProjectProperties(request.Location, dictionary);
        result = new ProjectPropertiesSet(properties.ToList());
      }
      catch (System.Exception ex)
      {
        LoggingHelper.Logger.Error(ex);
        // Any failure is logged and answered with an empty property list rather than an error, so
        // callers cannot tell a failure from a project with no properties.
        result = new ProjectPropertiesSet(new System.Collections.Generic.List<RdProjectProperty>());
      }
      return result;
    }
  }
}
