/*
 * Drives profiler measurement through the unit-test run: data collection is switched on and off
 * around each meaningful task group, and everything gathered is saved once when the whole run
 * finishes, while run-start and per-task events do nothing.
 */
using JetBrains.Common.UnitTesting.ClientController;
using JetBrains.Common.UnitTesting.ClientController.Tasks;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.Profiler.Api;

namespace JetBrains.dotTrace.UnitTesting.ClientController
{
    public class PerformanceTaskRunnerClientController : TaskRunnerClientControllerBase
    {
        public PerformanceTaskRunnerClientController(IRemoteTaskServer remoteTaskServer)
            : base(remoteTaskServer)
        {
        }

        public override void HandleRunStarted()
        {
        }

        public override void HandleRunFinished()
        {
            // Saving happens only here, so data from every group in the run is written in a single
            // save.
            MeasureProfiler.SaveData();
        }

        public override void HandleTaskStarted(ITaskHierarchy taskHierarchy)
        {
        }

        public override void HandleTaskFinished(ITaskHierarchy taskHierarchy)
        {
        }

        public override void HandleMeaningfulTaskGroupStarted()
        {
            MeasureProfiler.StartCollectingData();
        }

        public override void HandleMeaningfulTaskGroupFinished()
        {
            MeasureProfiler.StopCollectingData();
        }
    }
}
