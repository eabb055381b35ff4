/*
 * Extends IValue with a sequence of values, each typed as object.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations
{
  public interface IEnumValue : IValue
  {
    IEnumerable<object> Values { get; }
  }
}
