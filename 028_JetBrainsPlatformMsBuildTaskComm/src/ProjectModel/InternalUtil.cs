/*
 * Reaches into MSBuild's project collection to find or drop cached project XML. GetAllImports
 * gathers every ProjectRootElement with a given full path, first from the project's evaluated
 * imports and then from the collection's root element cache, read through reflection; the editing
 * actions use it to apply one edit to each copy. ClearInternalStructures uses the same reflected
 * members to drop a project from the collection's caches. Each private member is looked up under
 * two names, with and without a leading underscore, and any failure is logged rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Reflection;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
    public static class InternalUtil
    {
        /// <summary>
        /// Returns all Imports with specified FullPath
        /// </summary>
        public static ICollection<ProjectRootElement> GetAllImports(Project project, string fullPath)
        {
            // The result is a set, so an element found both among the imports and in the cache is
            // returned once. Paths are compared with ==, which is exact and case-sensitive.
            var result = new HashSet<ProjectRootElement>();

            // workaround of inconsistence inside MSBuild implementation
            // only import already loaded in project are aggregated
            // but no import which are loaded after project will show up
            foreach (var import in project.Imports)
            {
                var element = import.ImportedProject;
                if (element.FullPath == fullPath)
                    result.Add(element);
            }

            // If reflection fails partway, the exception is logged and the elements found so far
            // are still returned. With no match at all the result is empty, and the callers' loops
            // do nothing.
            try
            {
                var projectCollection = project.ProjectCollection;

                // find all cached xml containing import and aggregate imported element
                object projectRootElementCache = projectCollection.GetFieldOrPropertyValue("projectRootElementCache") ??
                                                 projectCollection.GetFieldOrPropertyValue("_projectRootElementCache");

                if (projectRootElementCache != null)
                {
                    object strongCache = projectRootElementCache.GetFieldOrPropertyValue("strongCache") ?? projectRootElementCache.GetFieldOrPropertyValue("_strongCache");

                    if (strongCache is IEnumerable)
                    {
                        // Only entries that are ProjectRootElement instances are considered, and
                        // anything else in the cache is skipped.
                        foreach (object reference in (IEnumerable)strongCache)
                        {
                            ProjectRootElement xml = reference as ProjectRootElement;
                            if (xml == null)
                                continue;

                            if (xml.FullPath == fullPath)
                                result.Add(xml);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.Logger.Error(exception);
            }

            return result;
        }

        /// <summary>
        /// WARNING: 
        /// This method is a dirty hack trying to synchronise internal MSBuild structures.
        /// </summary>
        public static void ClearInternalStructures(Project project)
        {
            try
            {
                var collection = project.ProjectCollection;

                // remove from project cache
                object loadedProjects = collection.GetFieldOrPropertyValue("loadedProjects") ?? collection.GetFieldOrPropertyValue("_loadedProjects");
                // Each step checks its own member for null, so a missing loaded-projects list does
                // not stop the cache steps. A missing root element cache, however, ends the method
                // before them.
                if (loadedProjects != null)
                    loadedProjects.InvokeDynamicMethod("RemoveProject", project);

                // remove from project xml element cache
                object projectRootElementCache = collection.GetFieldOrPropertyValue("projectRootElementCache") ?? collection.GetFieldOrPropertyValue("_projectRootElementCache");
                if (projectRootElementCache == null)
                    return;

                // eventually remove from internal lists
                object strongCache = projectRootElementCache.GetFieldOrPropertyValue("strongCache") ?? projectRootElementCache.GetFieldOrPropertyValue("_strongCache");
                if (strongCache != null)
                    strongCache.InvokeDynamicMethod("Remove", project.Xml);

                object weakCache = projectRootElementCache.GetFieldOrPropertyValue("weakCache") ?? projectRootElementCache.GetFieldOrPropertyValue("_weakCache");
                // The weak cache is cleared entirely, not only for this project.
                if (weakCache != null)
                    weakCache.InvokeDynamicMethod("Clear");
            }
            catch (Exception e)
            {
                LoggingHelper.Logger.Error(e);
            }
        }
    }
}
