/*
 * Works on MSBuild's internal ProjectCollection state through reflection. One method gathers every
 * in-memory ProjectRootElement for a file path. The other removes a project from the collection's
 * loaded-project list and root-element caches. Each internal member is looked up under two names,
 * with and without a leading underscore. Both methods catch and log any exception instead of
 * throwing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Core;
using JetBrains.Reflection;
using JetBrains.Util;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public static class InternalUtil
  {
    public static ICollection<ProjectRootElement> GetAllImports(Project project, string fullPath)
    {
      // A set, so an element found both among the imports and in the cache is returned once.
      var allImports = new HashSet<ProjectRootElement>();
      foreach (var resolvedImport in project.Imports)
      {
        var loadedProject = resolvedImport.ImportedProject;
        if (loadedProject.FullPath == fullPath)
        {
          allImports.Add(loadedProject);
        }
      }

      try
      {
        var rootProjectElementCache =
          project.ProjectCollection.GetFieldOrPropertyValue("projectRootElementCache")
          ?? project.ProjectCollection.GetFieldOrPropertyValue("_projectRootElementCache");
        var strongCache =
          rootProjectElementCache?.GetFieldOrPropertyValue("strongCache")
          ?? rootProjectElementCache?.GetFieldOrPropertyValue("_strongCache");
        // Cache entries that are not ProjectRootElement or that have another path are ignored. If
        // the cache cannot be found or enumerated, only the elements taken from the imports are
        // returned.
        if (strongCache is IEnumerable enumerable)
        {
          foreach (var p in enumerable)
          {
            if (p is ProjectRootElement prj && prj.FullPath == fullPath)
            {
              allImports.Add(prj);
            }
          }
        }
      }
      catch (Exception e)
      {
        LoggingHelper.Logger.Error(e);
      }

      return allImports;
    }

    public static void ClearInternalStructures(Project project)
    {
      try
      {
        var pc = project.ProjectCollection;
        var loadedProjects = pc.GetFieldOrPropertyValue("loadedProjects") ?? pc.GetFieldOrPropertyValue("_loadedProjects");
        // Removal from the loaded list comes first, so it still happens when the cache lookup
        // below finds nothing and returns early.
        loadedProjects?.InvokeDynamicMethod("RemoveProject", project);

        var rootProjectElementCache = pc.GetFieldOrPropertyValue("projectRootElementCache") ?? pc.GetFieldOrPropertyValue("_projectRootElementCache");
        if (rootProjectElementCache == null)
          return;

        var strongCache = rootProjectElementCache.GetFieldOrPropertyValue("strongCache") ?? rootProjectElementCache.GetFieldOrPropertyValue("_strongCache");
        // Only this project's own root element is removed from the strong cache, whereas the weak
        // cache is cleared entirely.
        strongCache?.InvokeDynamicMethod("Remove", project.Xml);

        var weakCache = rootProjectElementCache.GetFieldOrPropertyValue("weakCache") ?? rootProjectElementCache.GetFieldOrPropertyValue("_weakCache");
        weakCache?.InvokeDynamicMethod("Clear");
      }
      catch (Exception e)
      {
        LoggingHelper.Logger.Error(e);
      }
    }
  }
}
