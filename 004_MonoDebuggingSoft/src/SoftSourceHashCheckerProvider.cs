/*
 * Creates a SourceHashChecker with a byte transform for each hash algorithm name.
 */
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
      // SHA1 and SHA256 inputs lose their first byte, so five bytes become the last four; MD5
      // bytes pass unchanged.
      return new SourceHashChecker(myLogger, new System.Collections.Generic.Dictionary<string, System.Func<byte[], byte[]>>
      {
        ["SHA1"] = bytes => bytes.Skip(1).ToArray(),
        ["SHA256"] = bytes => bytes.Skip(1).ToArray(),
        ["MD5"] = bytes => bytes,
      });
    }
  }
}
