// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTraceOptions): options of the explorer's editors.
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public class StackTraceOptions
  {
    public IProperty<bool> WrapLines { get; } = new Property<bool>("StackTraceOptions.WrapLines");
  }
}
