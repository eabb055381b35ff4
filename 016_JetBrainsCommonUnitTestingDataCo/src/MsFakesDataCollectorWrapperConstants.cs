/*
 * Supplies the collector URI and friendly name used by the wrapper's attributes, and the
 * configuration element naming the wrapped type.
 */
namespace JetBrains.Common.UnitTesting.DataCollector
{
    public static class MsFakesDataCollectorWrapperConstants
    {
        public const string Uri = "datacollector://JetBrains/FakesDataCollectorWrapper/1.0";
        public const string FriendlyName = "JetBrainsProfiler_FakesDataCollectorWrapper";
        public const string WrappedDataCollectorTypeNameAttribute = "WrappedDataCollectorTypeName";
    }
}
