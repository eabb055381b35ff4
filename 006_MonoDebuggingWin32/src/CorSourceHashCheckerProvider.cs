// ReSharper disable AccessToDisposedClosure

using System;
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorSourceHashCheckerProvider : ISourceHashCheckerProvider
  {
    private readonly ILogger myLogger;

    public CorSourceHashCheckerProvider(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// Each of the three algorithm names maps to a function that returns its input bytes unchanged.
    /// A new checker and map are built on every call, all sharing the logger given at construction.
    /// </summary>
    public SourceHashChecker GetSourceHashChecker()
    {
      return new SourceHashChecker(myLogger, new Dictionary<string, Func<byte[], byte[]>>
      {
        {"SHA1", bytes => bytes},
        {"SHA256", bytes => bytes},
        {"MD5", bytes => bytes}
      });
    }
  }
}
