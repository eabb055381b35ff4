/*
 * Writes verbose log output describing a project load request and its result. The two public Log
 * extension methods return their argument unchanged, so they can wrap a value inline. The result
 * overload logs each contained project through the private overload, which uses FormatMetadata and
 * the nested ProjectItemIdFormatter to render metadata lists and item ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
    public static class LoggingHelper
    {
        /// <summary>
        /// Shared logger for the ProjectModel category; InternalUtil also reports its caught
        /// exceptions here.
        /// </summary>
        public static readonly ILogger Logger = JetBrains.Util.Logging.Logger.GetLogger("ProjectModel");

        [NotNull]
        public static RdProjectLoadContext Log([NotNull] this RdProjectLoadContext content)
        {
            Logger.Verbose("Project load context:");
            // Each section prints its count before its entries, so an empty collection still
            // produces a line showing zero.
            Logger.Verbose("  Context properties ({0}): ", content.Properties.Count);
            foreach (var p in content.Properties)
                Logger.Verbose("    {0} = '{1}'", p.Name, p.Value);
            Logger.Verbose("  Targets to build ({0}): ", content.Targets.Count);
            foreach (string target in content.Targets)
                Logger.Verbose("    {0}", target);

            return content;
        }

        [NotNull]
        public static RdProjectLoadResult Log([NotNull] this RdProjectLoadResult result)
        {
            // A fatal error is logged, but it does not stop the per-project output below.
            if (result.FatalError != null)
                Logger.Verbose("Fatal Error: {0}", result.FatalError.PresentableTest);

            foreach (var project in result.Projects)
            {
                // The TargetFramework property's evaluated value labels each project's block. When
                // SingleItem yields null, the label reads Unknown target framework instead.
                var tfmProperty = project.Properties.Where(x => x.Name == "TargetFramework").SingleItem();
                string tfm = tfmProperty != null ? tfmProperty.EvaluatedValue : "Unknown target framework";
                Logger.Verbose("Project load result for: {0}", tfm);
                Log(project);
            }

            return result;
        }

        /// <summary>
        /// Writes each block of the project indented under the heading that the result overload
        /// printed, with property lines also showing whether the property came from an import.
        /// </summary>
        private static void Log([NotNull] RdProject project)
        {
            foreach (var error in project.TargetErrors)
                Logger.Verbose("  Target error: {0}", error.PresentableTest);

            foreach (var warning in project.TargetWarnings)
                Logger.Verbose("  Target warning: {0}", warning.PresentableTest);

            Logger.Verbose("  {0} item definitions", project.ItemDefinitions.Count);
            foreach (var definition in project.ItemDefinitions)
                Logger.Verbose("    {0}{1}", definition.ItemType, FormatMetadata(definition.Metadata));

            Logger.Verbose("  {0} items", project.Items.Count);
            // The doubled braces are literal, so an item line ends like Id:{This ItemType=Compile,
            // UnevaluatedInclude=Foo.cs}.
            foreach (var item in project.Items)
                Logger.Verbose("    {0} = {1}{2} Id:{{{3}}}", item.Id.ItemType, item.EvaluatedInclude, FormatMetadata(item.Metadata), ProjectItemIdFormatter.Format(item.Id));

            Logger.Verbose("  {0} properties", project.Properties.Count);
            foreach (var property in project.Properties)
                Logger.Verbose("    {0} = {1} (IsImported={2})", property.Name, property.EvaluatedValue, property.IsImported);

            Logger.Verbose("  {0} imports", project.Imports.Count);
            foreach (var import in project.Imports)
                Logger.Verbose("    {0} [Label={1}] Id:{{{2}}}", import.ProjectPath, import.Label, import.Id.Project);

            Logger.Verbose("  {0} wildcards", project.WildcardItems.Count);
            foreach (var item in project.WildcardItems)
                Logger.Verbose("    Include = {0} Exclude = {1}{2} Id:{{{3}}}", item.Include, item.Exclude, FormatMetadata(item.Metadata), ProjectItemIdFormatter.Format(item.Id));

            foreach (var targetResult in project.TargetResults)
            {
                // Targets that produced no items are skipped, so no header is written for them.
                if (targetResult.TargetItems.Count <= 0)
                    continue;

                Logger.Verbose("  {0} '{1}' target results", targetResult.TargetItems.Count, targetResult.Target);
                foreach (var item in targetResult.TargetItems)
                    Logger.Verbose("    {0} [{1}]", item.ItemSpec, FormatMetadata(item.Metadata));
            }
        }

        private static string FormatMetadata(List<RdProjectMetadata> metadata)
        {
            // Empty metadata adds nothing to the line. Otherwise the text starts with a space, so
            // a single entry Link with value a.cs renders as " [Link = a.cs]" right after the
            // preceding value.
            if (metadata.IsEmpty()) return string.Empty;

            var meta = metadata.Select(projectMetadata => $"{projectMetadata.Name} = {projectMetadata.EvaluatedValue}").AggregateString(",");
            return $" [{meta}]";
        }

        /// <summary>
        /// Turns an item id into text according to its kind. It holds no state, so one static
        /// instance serves every call to Format.
        /// </summary>
        private class ProjectItemIdFormatter : ProjectItemIdVisitor<string>
        {
            private static readonly ProjectItemIdFormatter ourInstance = new ProjectItemIdFormatter();

            public static string Format(RdProjectItemId id)
            {
                return ourInstance.Visit(id);
            }

            protected override string VisitThisProjectItem(RdThisProjectItemId id)
            {
                return string.Format("This ItemType={0}, UnevaluatedInclude={1}", id.ItemType, id.UnevaluatedInclude);
            }

            protected override string VisitImportedProjectItem(RdImportedProjectItemId id)
            {
                return string.Format("Import ItemType={0}, UnevaluatedInclude={1}, ImportProjectFile={2}", id.ItemType, id.UnevaluatedInclude, id.ImportProjectFile);
            }

            /// <summary>
            /// Evaluated ids show their EvaluatedInclude, while the other two kinds show the
            /// unevaluated include, and imported ids also name their import file.
            /// </summary>
            protected override string VisitEvaluatedProjectItem(RdEvaluatedProjectItemId id)
            {
                return string.Format("Evaluated ItemType={0}, EvaluatedInclude={1}", id.ItemType, id.EvaluatedInclude);
            }
        }
    }
}
