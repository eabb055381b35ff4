// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.RefactoringsTaskExecutor): runs one task of a refactoring with its
// progress shown in the refactoring's window. Plain: the task runs at once on the calling thread, after the window
// attached its progress view; the executor's lifetime ends with the task.
using System;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Progress;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class RefactoringsTaskExecutor : ITaskExecutor
  {
    private readonly Func<Lifetime, IProgressIndicatorModel, IntPtr> myAttachUi;
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();

    public RefactoringsTaskExecutor(TaskThreadAffinity affinity, Func<Lifetime, IProgressIndicatorModel, IntPtr> attachUi)
    {
      myAttachUi = attachUi;
    }

    public Lifetime DisposablesGlobal => myLifetime.Lifetime;
    public ProgressIndicator ProgressIndicator { get; } = new ProgressIndicator();

    public bool ExecuteTask(string name, Action<IProgressIndicator> task)
    {
      try
      {
        ProgressIndicator.StepName.Value = name;
        myAttachUi(myLifetime.Lifetime, ProgressIndicator);
        if (!ProgressIndicator.IsCanceled.Value)
          task(ProgressIndicator);
        return !ProgressIndicator.IsCanceled.Value;
      }
      finally
      {
        myLifetime.Terminate();
      }
    }
  }
}
