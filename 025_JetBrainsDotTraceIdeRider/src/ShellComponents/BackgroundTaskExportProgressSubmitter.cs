/*
 * Routes export progress into Rider's background task list. AddProgress wraps each progress
 * indicator with RiderBackgroundTaskBuilder and registers it with the host under the caller's
 * lifetime. The IHideImplementation marker names StatusBarExportProgressSubmitter as the
 * implementation this one hides.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Progress;
using JetBrains.DotTrace.Features.Export;
using JetBrains.DotTrace.Features.ShellComponents.Local;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Features.BackgroundTasks;

namespace JetBrains.DotTrace.Ide.Rider.ShellComponents
{
  [ShellComponent]
  public class BackgroundTaskExportProgressSubmitter : IExportProgressSubmitter, IHideImplementation<StatusBarExportProgressSubmitter>
  {
    /// <summary>
    /// Host that receives the background tasks; it is set once in the constructor.
    /// </summary>
    [NotNull] private readonly RiderBackgroundTaskHost myRiderBackgroundTaskHost;

    public BackgroundTaskExportProgressSubmitter(
      [NotNull] RiderBackgroundTaskHost riderBackgroundTaskHost)
    {
      myRiderBackgroundTaskHost = riderBackgroundTaskHost;
    }

    public void AddProgress(Lifetime lifetime, IProgressIndicatorModel progress)
    {
      myRiderBackgroundTaskHost.AddNewTask(lifetime, RiderBackgroundTaskBuilder.FromProgressIndicator(progress));
    }

    public bool CanAddProgress()
    {
      // Unconditional, so every caller is told that progress can be added.
      return true;
    }
  }
}
