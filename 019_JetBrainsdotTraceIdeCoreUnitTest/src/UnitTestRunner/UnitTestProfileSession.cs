/*
 * Wraps a delegate that turns a profile configuration into a running profiling instance.
 * StartProfiling only invokes it, and the controller treats a null result as a cancelled run.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner
{
    public class UnitTestProfileSession
    {
        private readonly Func<ProfileConfiguration, IMeasureProfilingInstance> myRunner;

        public UnitTestProfileSession(Func<ProfileConfiguration, IMeasureProfilingInstance> runner)
        {
            myRunner = runner;
        }

        [CanBeNull]
        public IMeasureProfilingInstance StartProfiling(ProfileConfiguration configuration)
        {
            return myRunner(configuration);
        }
    }
}
