/*
 * Declares a contract whose single property maps Type keys to strings.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations
{
  public interface IValue
  {
    Dictionary<Type, string> BindTo { get; }
  }
}
