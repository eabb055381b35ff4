/*
 * Registers the base metadata tools as a soft debugger session component, adding nothing.
 */
using JetBrains.Annotations;
using Mono.Debugging.Autofac;
using Mono.Debugging.Tools.Impl;

namespace Mono.Debugging.Soft.Tools.JetMetadataImpl;

[DebuggerSessionComponent(typeof(SoftDebuggerType))]
public class SoftJetMetadataTools : MetadataTools
{
  public SoftJetMetadataTools()
  {
  }
}
