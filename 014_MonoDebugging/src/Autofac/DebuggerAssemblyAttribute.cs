/*
 * Assembly-level marker that the marked-assembly providers check for when collecting debugger
 * assemblies.
 */
using System;

namespace Mono.Debugging.Autofac
{
  [AttributeUsage(System.AttributeTargets.Assembly)]
  public class DebuggerAssemblyAttribute : Attribute
  {
  }
}
