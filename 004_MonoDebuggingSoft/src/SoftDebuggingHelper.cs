/*
 * Caches the debugging help assembly value and its type for each app domain id. Each is loaded
 * through the supplied delegate only when that domain has no entry yet. RemoveDomain drops both
 * entries for a domain.
 */
using System;
using System.Collections.Concurrent;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggingHelper : DebuggingHelper<SoftEvaluationContext, TypeMirror, Value>
  {
    /// <summary>
    /// Keyed by AppDomainMirror.Id; both maps use the same keys and are cleared together.
    /// </summary>
    private readonly ConcurrentDictionary<long, Value> myDomainToDebuggingHelp;
    private readonly ConcurrentDictionary<long, TypeMirror> myDomainToDebuggingHelpType;

    public SoftDebuggingHelper(ILogger logger) : base(logger)
    {
      myDomainToDebuggingHelp = new ConcurrentDictionary<long, Value>();
      myDomainToDebuggingHelpType = new ConcurrentDictionary<long, TypeMirror>();
    }

    protected override Value GetOrCreateDebuggingHelpAssembly(
      SoftEvaluationContext context, Func<Value> loadHelpAssembly)
    {
      // The loader runs only on a miss; later calls in the same domain get the cached value.
      return myDomainToDebuggingHelp.GetOrAdd(context.Domain.Id, x => loadHelpAssembly());
    }

    protected override TypeMirror GetOrCreateDebuggingHelpAssemblyType(
      SoftEvaluationContext context, Func<TypeMirror> loadHelpAssemblyType)
    {
      return myDomainToDebuggingHelpType.GetOrAdd(context.Domain.Id, x => loadHelpAssemblyType());
    }

    public void RemoveDomain(AppDomainMirror domainMirror)
    {
      // After removal, the next request with this id loads the assembly and type again.
      var key = domainMirror.Id;
      myDomainToDebuggingHelp.TryRemove(key, out _);
      myDomainToDebuggingHelpType.TryRemove(key, out _);
    }
  }
}
