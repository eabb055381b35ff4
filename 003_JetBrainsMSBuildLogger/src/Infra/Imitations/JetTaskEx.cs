/*
 * Wraps Task.Delay, so callers get a task that completes after the given span.
 */
using System;
using System.Threading.Tasks;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
  internal static class JetTaskEx
  {
    internal static Task Delay(TimeSpan fromSeconds) => Task.Delay(fromSeconds);
  }
}
