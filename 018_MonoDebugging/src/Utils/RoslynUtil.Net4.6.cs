using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.CodeAnalysis.CSharp;
using Mono.Debugging.Autofac;
using Mono.Debugging.BindingRedirects;
using Mono.Debugging.Client;
using IgnoresAccessChecksToAttribute = System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute;

namespace Mono.Debugging.Utils
{
  public static partial class RoslynUtil
  {
  }
}
