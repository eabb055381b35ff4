using System.Linq;
using Autofac;
using Autofac.Core;
using JetBrains.Util;

namespace Mono.Debugging.Autofac
{
  public partial class JetLoggingModule
  {
    /// <summary>
    /// A constructor parameter typed <see cref="ILogger"/> gets the logger named after the component's concrete type.
    /// </summary>
    private static void OnComponentPreparing(object sender, PreparingEventArgs e)
    {
      var limitType = e.Component.Activator.LimitType;
      e.Parameters = e.Parameters.Union(new Parameter[]
      {
        new ResolvedParameter((p, _) => p.ParameterType == typeof(ILogger), (p, _) => GetLogger(limitType))
      });
    }
  }
}
