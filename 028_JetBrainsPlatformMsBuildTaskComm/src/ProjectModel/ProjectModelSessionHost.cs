/*
 * Connects a protocol project-model session to MSBuild work on the local side. The constructor
 * builds one ProjectCollectionFactory and shares it among the ProjectsManager, the
 * ProjectPropertiesCalculator and every edit-properties host, so all of them use the session's
 * toolset context. For each project entry in the session, ForEachProject registers the id and path
 * with the manager, queues an unregister for when that entry's lifetime ends, and binds every
 * remote call to a private method that forwards to the manager under that id. Per-project handlers
 * are bound only after RegisterProject has run. Session-wide property evaluation is bound once and
 * turns any exception into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Properties;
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
        /// <summary>
        /// Per-project state keyed by RdProjectId; nearly every per-project handler below forwards
        /// here.
        /// </summary>
        private readonly ProjectsManager myHost;
        /// <summary>
        /// Used only for CalculateProperties, which gets the project location from myHost and does
        /// the calculation here.
        /// </summary>
        private readonly ProjectPropertiesCalculator myProjectPropertiesCalculator;

        public ProjectModelSessionHost(Lifetime lifetime, JetBrains.Platform.MsBuildModel.ProjectModelSession protocolSession)
        {
            var projectCollectionFactory = new ProjectCollectionFactory(protocolSession.ToolsetContext);
            myHost = new ProjectsManager(projectCollectionFactory);
            myProjectPropertiesCalculator = new ProjectPropertiesCalculator(projectCollectionFactory);

            // ForEachProject runs for each project entry, and each run gets its own lifetime that
            // the unregister action below is tied to.
            protocolSession.Projects.View(lifetime, ForEachProject);
            // Bound without a lifetime, so this handler stays in place for the whole session
            // object.
            protocolSession.EvaluateProjectProperties.Set(EvaluateProjectProperties);

            // A new MsBuildEditProjectPropertiesHost is made for each non-null edit session and
            // works within that session's lifetime lt.
            protocolSession.EditPropertiesSession.ViewNotNull(lifetime, (lt, session) =>
            {
                var sessionHost = new MsBuildEditProjectPropertiesHost(projectCollectionFactory);
                sessionHost.HandleSession(lt, session, protocolSession.ToolsetContext);
            });
        }

        private void ForEachProject(Lifetime projectLifetime, RdProjectId id, MsBuildModel.Project project)
        {
            var logger = LoggingHelper.Logger;
            logger.Verbose("Get protocol project {0} '{1}'", id, project.ProjectPath);
            myHost.RegisterProject(id, new JetBrains.Platform.MsBuild.TaskCommon.Utils.MsBuildPath(project.ProjectPath));
            // Keeps the manager's registrations in step with the protocol: when the entry's
            // lifetime ends, its id is dropped.
            projectLifetime.AddAction(() => myHost.UnregisterProject(id));

            // Each binding goes through SetAndLogErrors with the shared logger, so failures in any
            // handler are written to the same log.
            project.LoadOrUpdate.SetAndLogErrors(projectContext => LoadOrUpdate(id, projectContext), logger);
            // Unload does its work and hands the incoming value back unchanged as the call's
            // result.
            project.Unload.SetAndLogErrors(
                e =>
                {
                    Unload(id);
                    return e;
                }, logger);
            project.GetItems.SetAndLogErrors(_ => GetItems(id), logger);
            project.GetProjectFile.SetAndLogErrors(context => GetProjectFile(id, context), logger);
            // Handlers with no value of their own return RdVoid.Instance because the protocol call
            // is bound through a delegate that must return something.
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

        private RdCalculatePropertiesResult CalculateProjectProperties(RdProjectId id, RdCalculatePropertiesContext context)
        {
            var location = myHost.GetProjectLocation(id);
            return myProjectPropertiesCalculator.Calculate(location, context);
        }

        private void ModifyConfigurations(RdProjectId id, RdModifyConfigurationsContext context)
        {
            myHost.ModifyConfigurations(id, context);
        }

        private void EnsureExcluded(RdProjectId id, RdProjectItemId itemId)
        {
            myHost.EnsureExcluded(id, itemId);
        }

        private void EnsureIncluded(RdProjectId id, RdProjectItemId itemId)
        {
            myHost.EnsureIncluded(id, itemId);
        }

        private void AddImport(RdProjectId id, RdAddImportContext context)
        {
            myHost.AddImport(id, context);
        }

        private void RemoveImport(RdProjectId id, RdProjectImportId importId)
        {
            myHost.RemoveImport(id, importId);
        }

        private RdProjectItemId AddItem(RdProjectId id, RdAddItemContext context)
        {
            // ToDictionary throws on a repeated metadata name, so an add request with duplicate
            // names fails before reaching the manager.
            var metadata = context.Metadata.ToDictionary(x => x.Name, x => x.EvaluatedValue);
            return myHost.AddItem(id, context.ItemId, context.Condition, metadata);
        }

        private RdProjectItemId UpdateItem(RdProjectId id, RdUpdateItemContext context)
        {
            // Null metadata is what separates this from UpdateItemWithMetadata, which passes a
            // dictionary built from the request.
            return myHost.UpdateItem(id, context.ItemId, context.ItemType, context.UnevaluatedInclude, null);
        }

        private RdProjectItemId UpdateItemWithMetadata(RdProjectId id, RdUpdateItemWithMetadataContext context)
        {
            // As in AddItem, two metadata entries with the same name make ToDictionary throw and
            // the update never runs.
            return myHost.UpdateItem(id, context.ItemId, context.ItemType, context.UnevaluatedInclude,
                context.Metadata.ToDictionary(x => x.Name, x => x.EvaluatedValue));
        }

        private void RemoveItem(RdProjectId id, RdRemoveItemContext context)
        {
            myHost.RemoveItem(id, context.ItemId);
        }

        private void SaveProperties(RdProjectId id, RdSavePropertiesContext context)
        {
            myHost.SaveProperties(id, context);
        }

        private RdGetProjectFileResult GetProjectFile(RdProjectId id, RdGetProjectFileContext context)
        {
            // With no ImportProject the main project file is returned; otherwise the file of the
            // named import's project is returned.
            if (context.ImportProject == null)
                return new RdGetProjectFileResult(myHost.GetProjectFile(id));
            else
                return new RdGetProjectFileResult(myHost.GetProjectFile(id, context.ImportProject.Project));
        }

        private GetItemsResult GetItems(RdProjectId id)
        {
            var projectItems = myHost.GetItems(id);
            // Converts the manager's items into the protocol form that GetItemsResult carries.
            var items = Bindings.Bind(projectItems);
            return new GetItemsResult(items);
        }

        private RdProjectLoadResult LoadOrUpdate(RdProjectId id, RdProjectLoadContext projectContext)
        {
            return myHost.LoadOrReload(id, projectContext);
        }

        private void Unload(RdProjectId id)
        {
            myHost.Unload(id);
        }

        private ProjectPropertiesSet EvaluateProjectProperties(ProjectPropertiesRequest request)
        {
            try
            {
                // A repeated property name makes ToDictionary throw, which lands in the catch
                // below.
                var inputProperties = request.Properties.ToDictionary(x => x.Name, x => x.Value);
                var projectProperties = myHost.EvaluateProjectProperties(request.Location, inputProperties);
                return new ProjectPropertiesSet(projectProperties.ToList());
            }
            catch (Exception e)
            {
                LoggingHelper.Logger.Error(e);
                return new ProjectPropertiesSet(new List<RdProjectProperty>());
            }
        }
    }
}
