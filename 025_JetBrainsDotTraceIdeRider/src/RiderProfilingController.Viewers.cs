using System;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.DotTrace.Ide.Rider
{
  public partial class RiderProfilingController
  {
    private readonly object myStartLock = new object();
    private Lifetime? myStartedFor;

    /// <summary>Called with the profiling's lifetime once the controller follows the profiling.</summary>
    public Action<Lifetime> ProfilingLifetimeReady { get; set; }

    /// <summary>
    /// The controller as a viewer of the profiling together with another viewer: the first of its viewers the
    /// profiling tells of its start makes the controller follow the profiling, then the other viewer is told.
    /// </summary>
    public ICustomProfilingViewer ToProfilingInstance(ICustomProfilingViewer viewer) => new ControllerViewer(this, viewer);

    private void StartOnce(Lifetime profilerLt, IHostProfileSubscription subscription)
    {
      lock (myStartLock)
      {
        if (myStartedFor == profilerLt)
          return;
        myStartedFor = profilerLt;
      }
      BeforeProfilingStarted(profilerLt, subscription);
      ProfilingLifetimeReady?.Invoke(profilerLt);
    }

    private sealed class ControllerViewer : ICustomProfilingViewer
    {
      private readonly RiderProfilingController myController;
      private readonly ICustomProfilingViewer myViewer;

      public ControllerViewer(RiderProfilingController controller, ICustomProfilingViewer viewer)
      {
        myController = controller;
        myViewer = viewer;
      }

      public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
      {
        myController.StartOnce(profilerLt, hostProfileSubscription);
        myViewer.BeforeProfilingStarted(profilerLt, hostProfileSubscription);
      }
    }
  }
}
