/*
 * Lets another data collector run only when the current process has COR_PROFILER set, and passes
 * its calls through. Initialize loads that collector by a type name read from the configuration,
 * creates it and forwards the same arguments to it. Environment variables it asks for are returned
 * with COR_* entries filtered out. Dispose releases it before the base class.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JetBrains.Common.UnitTesting.DataCollector
{
    using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;

    [DataCollectorFriendlyName(MsFakesDataCollectorWrapperConstants.FriendlyName)]
    [DataCollectorTypeUri(MsFakesDataCollectorWrapperConstants.Uri)]
    public class MsFakesDataCollectorWrapper : DataCollector, ITestExecutionEnvironmentSpecifier
    {
        private const string CorEnvKeyPrefix = "COR_";
        private const string CorProfilerEnvKey = "COR_PROFILER";
        private const string JetBrainsProfilerChainEnvKey = "JETBRAINS_PROFILER_CORE_CHAIN";

        /// <summary>
        /// Stays null when COR_PROFILER is unset or any loading step fails; then no variables are
        /// added and Dispose only runs the base.
        /// </summary>
        private DataCollector myWrappedDataCollector;

        public override void Initialize(
            XmlElement configurationElement,
            DataCollectionEvents events,
            DataCollectionSink dataSink,
            DataCollectionLogger logger,
            DataCollectionEnvironmentContext environmentContext)
        {
            try
            {
                var corProfiler = Environment.GetEnvironmentVariable(CorProfilerEnvKey);
                if (corProfiler == null)
                    return;

                // A bare name in SelectSingleNode matches a child element of that name, not an XML
                // attribute; if it is absent, ?. yields null.
                var wrappedTypeName = configurationElement.SelectSingleNode(MsFakesDataCollectorWrapperConstants.WrappedDataCollectorTypeNameAttribute)?.InnerText;
                if (wrappedTypeName == null)
                {
                    logger.LogError(environmentContext.SessionDataCollectionContext, "Wrapped DataCollector type name not specified");
                    return;
                }

                // This overload returns null for an unresolvable name rather than throwing.
                var type = Type.GetType(wrappedTypeName);
                if (type == null)
                {
                    logger.LogError(environmentContext.SessionDataCollectionContext,
                        $"Failed to get type by name '{wrappedTypeName}'");
                    return;
                }

                // The as cast gives null when the created type does not derive from DataCollector.
                this.myWrappedDataCollector = Activator.CreateInstance(type) as DataCollector;
                if (this.myWrappedDataCollector == null)
                {
                    logger.LogError(environmentContext.SessionDataCollectionContext,
                        $"Failed to create instance of type '{type.FullName}'");
                    return;
                }

                this.myWrappedDataCollector.Initialize(configurationElement, events, dataSink, logger, environmentContext);
            }
            catch (Exception ex)
            {
                // Failures, including any thrown by the wrapped Initialize, are logged instead of
                // propagated; in that last case the field stays set.
                logger.LogException(environmentContext.SessionDataCollectionContext, ex, DataCollectorMessageLevel.Error);
            }
        }

        public IEnumerable<KeyValuePair<string, string>> GetTestExecutionEnvironmentVariables()
        {
            if (!(this.myWrappedDataCollector is ITestExecutionEnvironmentSpecifier envSpecifier))
                return Array.Empty<KeyValuePair<string, string>>();

            var envVars = envSpecifier.GetTestExecutionEnvironmentVariables();
            // A null result is passed on as null, unlike the empty array returned when there is no
            // specifier.
            if (envVars == null)
                return null;

            var list = new List<KeyValuePair<string, string>>();
            // Example: COR_PROFILER=X becomes JETBRAINS_PROFILER_CORE_CHAIN=X,
            // COR_ENABLE_PROFILING is dropped, and PATH is kept unchanged.
            foreach (var pair in envVars)
            {
                // copy all variables except all COR_* ones, rename COR_PROFILER to JETBRAINS_PROFILER_CORE_CHAIN
                if (!pair.Key.StartsWith(CorEnvKeyPrefix))
                    list.Add(pair);
                else if (string.Equals(pair.Key, CorProfilerEnvKey))
                    list.Add(new KeyValuePair<string, string>(JetBrainsProfilerChainEnvKey, pair.Value));
            }
            return list;
        }
        
        protected override void Dispose(bool disposing)
        {
            this.myWrappedDataCollector?.Dispose();
            
            base.Dispose(disposing);
        }
    }
}
