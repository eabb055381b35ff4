/*
 * Base class for a test-platform in-process data collector. Initialize installs the profiler API
 * resolver. Each public session and test-case callback forwards to a protected virtual hook that
 * subclasses override. TestSessionEnd runs the last hook and then unregisters the resolver.
 */
using System;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollector.InProcDataCollector;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.InProcDataCollector;

namespace JetBrains.Common.UnitTesting.InProcDataCollector
{
  public abstract class ProfilerApiInProcDataCollectorBase : InProcDataCollection
  {
    private ProfilerApiAssemblyResolver myProfilerApiResolver;

    public void Initialize(IDataCollectionSink dataCollectionSink)
    {
      // Created before any hook runs, so later hooks that touch profiler API types can have the
      // assembly resolved.
      myProfilerApiResolver = new ProfilerApiAssemblyResolver();
    }

    protected virtual void OnTestSessionStart(TestSessionStartArgs testSessionStartArgs)
    {}

    protected virtual void OnTestCaseStart(TestCaseStartArgs testCaseStartArgs)
    {}

    protected virtual void OnTestCaseEnd(TestCaseEndArgs testCaseEndArgs)
    {}

    protected virtual void OnTestSessionEnd(TestSessionEndArgs testSessionEndArgs)
    {}

    public void TestSessionStart(TestSessionStartArgs testSessionStartArgs)
    {
      OnTestSessionStart(testSessionStartArgs);
    }

    public void TestCaseStart(TestCaseStartArgs testCaseStartArgs)
    {
      OnTestCaseStart(testCaseStartArgs);
    }

    public void TestCaseEnd(TestCaseEndArgs testCaseEndArgs)
    {
      OnTestCaseEnd(testCaseEndArgs);
    }

    public void TestSessionEnd(TestSessionEndArgs testSessionEndArgs)
    {
      // Exceptions from the subclass hook are swallowed so the resolver below is still disposed.
      try
      {
        OnTestSessionEnd(testSessionEndArgs);
      }
      catch (Exception)
      {
        // ignored
      }

      // Relies on Initialize having run earlier, because the field is set only there.
      myProfilerApiResolver.Dispose();
    }
  }
}
