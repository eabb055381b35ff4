/*
 * Supplies a source hash checker with an adjustment of the stored hash bytes for each algorithm:
 * SHA1 and SHA256 drop the first byte, and MD5 passes the bytes unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftSourceHashCheckerProvider : ISourceHashCheckerProvider
  {
    private readonly ILogger myLogger;

    public SoftSourceHashCheckerProvider(ILogger logger)
    {
      myLogger = logger;
    }

    public SourceHashChecker GetSourceHashChecker()
    {
      return new SourceHashChecker(myLogger, new Dictionary<string, System.Func<byte[], byte[]>>
      {
        {"SHA1", bytes => bytes.Skip(1).ToArray()},
        {"SHA256", bytes => bytes.Skip(1).ToArray()},
        {"MD5", bytes => bytes}
      });
    }
  }
}
