/*
 * Decides whether profiling may start. A combined provider is true only when no session is
 * registered and the manual flag, which starts as true, is set. The provider is exposed for
 * binding, and a sink bound to the lifetime caches its current value for CanStart.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;


namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling
{
    [ShellComponent]
    public class CanStartProfiling : ICanStartProfiling, ICanStartProfilingFacade
    {
        private readonly IDataSink<bool> myCanStartSink;
        private readonly IDataController<bool> myCanStartProfiling;


        public CanStartProfiling(Lifetime lifetime, [NotNull] ISessionCollection sessionCollection)
        {
            if (sessionCollection == null) throw new ArgumentNullException(nameof(sessionCollection));

            myCanStartProfiling = DataProviders.Create(true);
            
            // Example: with one session registered, HasRegisteredSession is true, its inverse is
            // false, and the result is false whatever the flag holds.
            CanStartProvider = sessionCollection.HasRegisteredSession.ToDataProvider().Invert().Combine(myCanStartProfiling, (b1, b2) => b1 && b2);
            myCanStartSink = CanStartProvider.ToSink(lifetime);
        }

        public bool CanStart()
        {
            return myCanStartSink.Value;
        }

        public IDataProvider<bool> CanStartProvider { get; }

        public void SetCanStart(bool enabled)
        {
            // Setting false blocks starting even while no session is registered.
            myCanStartProfiling.Value = enabled;
        }
    }
}
