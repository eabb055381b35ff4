/*
 * Session component that, on start, initializes binding redirects synchronously and then queues
 * the Roslyn warm-up on the thread pool.
 */
using JetBrains.Util;
using JetBrains.Util.Logging;
using Autofac;
using Mono.Debugging.Autofac;
using JetBrains.Annotations;
using Mono.Debugging.BindingRedirects;

namespace Mono.Debugging.Utils
{
  [DebuggerSessionComponent]
  public partial class RoslynWarmer : IStartable
  {
    private readonly IBindingRedirectManager myBindingRedirectManager;
    public ILogger Logger { get; }

    public RoslynWarmer(ILogger logger, IBindingRedirectManager bindingRedirectManager)
    {
      myBindingRedirectManager = bindingRedirectManager;
      Logger = logger;
    }

    public void Start()
    {
      myBindingRedirectManager.Initialize();
      // Not awaited, so Start returns immediately and warm-up problems surface only through the
      // logger.
      System.Threading.Tasks.Task.Run(() => RoslynUtil.WarmUpRoslyn(Logger));
    }
  }
}
