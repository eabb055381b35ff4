/*
 * A WPF application that also acts as an IScheduler: queued actions run asynchronously on its
 * dispatcher thread, and ending the given lifetime shuts down the current application.
 */
using System;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External
{
  public class JetWpfApplication : System.Windows.Application, IScheduler
  {
    private readonly ILogger myLogger;

    public JetWpfApplication(Lifetime lifetime, ILogger logger)
    {
      myLogger = logger;
      
      lifetime.OnTermination(() =>
      {
        System.Windows.Application.Current?.Shutdown();
      });
    }

    public void Queue(Action action)
    {
      Dispatcher.InvokeAsync(action);
    }

    public bool IsActive { get {  return true; }}
    public bool OutOfOrderExecution { get { return false; }}
  }
}
