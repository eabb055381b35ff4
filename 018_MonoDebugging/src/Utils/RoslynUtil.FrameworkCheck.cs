/*
 * Lazily decides, once per process, whether the installed .NET Framework is new enough for
 * compiling lambdas; non-Windows hosts always pass.
 */
using System;
using Autofac;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Win32;
using Mono.Debugging.Autofac;
using Mono.Debugging.BindingRedirects;
using Mono.Debugging.Client;
using IgnoresAccessChecksToAttribute = System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute;

namespace Mono.Debugging.Utils
{
  public static partial class RoslynUtil
  {
    public static readonly Lazy<bool> IsCorrectVersionFrameworkForLambda = new Lazy<bool>(() =>
    {
      if(!PlatformUtil.IsRunningUnderWindows)
        return true;
      try
      {
        // Reads the Release value from the 32-bit registry view; a missing key or value yields
        // false, otherwise the number goes to CheckFor46PlusVersion.
        using (var frameworkSetupKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
          return frameworkSetupKey != null && frameworkSetupKey.GetValue("Release") != null && CheckFor46PlusVersion((int) frameworkSetupKey.GetValue("Release"));
      }
      catch (Exception e)
      {
        // Any failure, including a Release value that is not an int, is logged and treated as
        // unsupported.
        Logger.GetLogger(nameof(RoslynUtil)).Error(e, "Unable to verify version .Net Framework");
        return false;
      }
    });
  }
}
