/*
 * Gives registered consumers the root directory used to map snapshot file paths. When the
 * EnableSnapshotFilesMapping setting is true for an open solution, that root is the solution
 * directory; otherwise it is null. The constructor subscribes to solution openings and setting
 * changes, and pushes each new value to every consumer through SetPathMappingRoot. Consumers join
 * through RegisterPathMappingRootConsumer and receive the current root straight away. The consumer
 * collection also serves as the lock that guards both the collection and the stored root.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Infrastructure;
using JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Settings;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup.PathMapping;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping
{
    [ShellComponent]
    internal class PathMappingRootProvider : IPathMappingRootProvider
    {
        /// <summary>
        /// Used as the lock object for itself and for myPathMappingRoot, so registration, removal
        /// and broadcast never interleave.
        /// </summary>
        [NotNull] private readonly ICollection<IPathMappingRootConsumer> myPathMappingRootConsumers;

        /// <summary>
        /// Null whenever mapping is off or no solution is open. Consumers are only told about a
        /// non-null value on registration.
        /// </summary>
        private string myPathMappingRoot;

        public PathMappingRootProvider([NotNull] Lifetime lifetime, [NotNull] ILogger logger, [NotNull] ISolutionStateTracker solutionStateTracker, [NotNull] ISettingsStore settingsStore)
        {
            if (logger == null) throw new ArgumentNullException("logger");
            if (solutionStateTracker == null) throw new ArgumentNullException("solutionStateTracker");
            if (settingsStore == null) throw new ArgumentNullException("settingsStore");

            myPathMappingRootConsumers = new List<IPathMappingRootConsumer>();

            // This is a live, application-wide view of the setting, so toggling it later re-runs
            // the WhenTrue handler below.
            var mappingEnabled = settingsStore
                                 .BindToContextLive(lifetime, ContextRange.ApplicationWide)
                                 .GetValueProperty(lifetime, (GeneralSettingsKey key) => key.EnableSnapshotFilesMapping);

             solutionStateTracker.AfterSolutionOpened.Advise(
                lifetime, (ISolution solution) => {
                            var solutionLifetime = solution.GetLifetime();
                            // The inner lifetime lasts while the setting stays true within the
                            // solution's lifetime. It ends when either the setting turns false or
                            // the solution closes.
                            mappingEnabled.WhenTrue(
                                solutionLifetime,
                                mappingLifetime => {
                                                     // The reset is registered before the root is set, so
                                                     // ending the mapping lifetime always broadcasts
                                                     // null. For example, if the setting is switched off
                                                     // while a solution is open, consumers get the
                                                     // solution directory first and then null.
                                                     mappingLifetime.OnTermination(() => SetPathMappingRoot(null));
                                                     SetPathMappingRoot(solution.SolutionDirectory.FullPath);
                                                   });
                          });
        }

        public void RegisterPathMappingRootConsumer(Lifetime lifetime, IPathMappingRootConsumer consumer)
        {
            // The consumer is added now and removed automatically when the lifetime ends, so a
            // consumer whose lifetime has ended stops receiving broadcasts.
            lifetime.Bracket(
                delegate
                {
                    lock (myPathMappingRootConsumers)
                        myPathMappingRootConsumers.Add(consumer);
                },
                delegate
                {
                    lock (myPathMappingRootConsumers)
                        myPathMappingRootConsumers.Remove(consumer);
                });

            // This lets a consumer that registers after the root was set catch up at once. While
            // the root is null, nothing is sent, because consumers start with no root.
            lock (myPathMappingRootConsumers)
            {
                if (myPathMappingRoot != null)
                    consumer.SetPathMappingRoot(myPathMappingRoot);
            }
        }

        /// <summary>
        /// Storing the value and notifying consumers happen under one lock, so a consumer that
        /// registers concurrently sees either the old or the new root. Consumer callbacks run while
        /// that lock is held.
        /// </summary>
        private void SetPathMappingRoot(string pathMappingRoot)
        {
            lock (myPathMappingRootConsumers)
            {
                myPathMappingRoot = pathMappingRoot;
                foreach (var consumer in myPathMappingRootConsumers)
                    consumer.SetPathMappingRoot(pathMappingRoot);
            }
        }
    }
}
