/*
 * Checks that a failed assembly load is answered with the version already available. The resolver
 * is called directly with a ResolveEventArgs naming a version that cannot exist, and must return
 * an assembly with the same simple name. The manager hooks the AppDomain's AssemblyResolve event,
 * and a recording logger counts its attempts. Those counts prove the manager answers each raise
 * exactly once and stops after Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Util;
using Mono.Debugging.BindingRedirects;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>Assembly loads the runtime can't satisfy are redirected to the version at hand.</summary>
  public class BindingRedirectTests
  {
    /// <summary>
    /// Keeps every logged message so tests can count resolve attempts; every level is enabled, so
    /// none is dropped.
    /// </summary>
    private sealed class RecordingLogger : ILogger
    {
      public readonly List<string> Messages = new List<string>();
      public string Category => "redirects";
      public bool IsEnabled(LoggingLevel level) => true;
      /// <summary>
      /// Adds under the list's lock, so log calls from several threads cannot corrupt it.
      /// </summary>
      public void Log(LoggingLevel level, string message, Exception exception = null) { lock (Messages) Messages.Add(message); }
    }

    [Fact]
    public void DefaultResolverTakesTheVersionAtHand()
    {
      var resolver = new DefaultBindingRedirectResolver(Logger.GetLogger("redirects"));
      // An assembly this test already uses, so some version of it is at hand to redirect to.
      var available = typeof(System.Reflection.Metadata.MetadataReader).Assembly.GetName();
      Assert.True(resolver.TryResolve(new ResolveEventArgs(available.Name + ", Version=99.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), out var assembly));
      Assert.Equal(available.Name, assembly.GetName().Name);
      // The assembly returned is the available one, not the requested version 99.
      Assert.NotEqual(new Version(99, 0, 0, 0), assembly.GetName().Version);
    }

    [Theory]
    [InlineData("System.IO.Compression.ZipFile")]
    [InlineData("System.IO.FileSystem.Primitives")]
    public void NameThatOnlyBeginsWithARedirectedOneGetsItsOwnAssembly(string name)
    {
      var resolver = new DefaultBindingRedirectResolver(Logger.GetLogger("redirects"));
      Assert.True(resolver.TryResolve(new ResolveEventArgs(name + ", Version=99.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), out var assembly));
      // The simple name must match exactly, so an answer found by prefix with another name fails
      // here.
      Assert.Equal(name, assembly.GetName().Name);
    }

    [Fact]
    public void ManagerHooksFailedLoadsOnceUntilDisposed()
    {
      var logger = new RecordingLogger();
      var manager = new BindingRedirectManager(logger, new IBindingRedirectResolver[] {new DefaultBindingRedirectResolver(logger)});
      manager.Initialize();
      // A second Initialize must not hook the event again, or the count check below would see
      // doubled log lines.
      manager.Initialize();

      // The test host's own handlers may load again, which raises the event again: the manager answers each raise once.
      var raised = 0;
      // Counts only raises for the missing name and returns null, so it never satisfies the load
      // itself.
      ResolveEventHandler count = (sender, args) =>
      {
        if (args.Name.StartsWith("No.Such.Assembly,")) raised++;
        return null;
      };
      AppDomain.CurrentDomain.AssemblyResolve += count;
      Assert.Throws<FileNotFoundException>(() => Assembly.Load("No.Such.Assembly, Version=1.0.0.0"));
      // The counting handler is removed so it does not outlive the test.
      AppDomain.CurrentDomain.AssemblyResolve -= count;
      var attempts = logger.Messages.FindAll(x => x.StartsWith("Could not resolve assembly for args: Name = No.Such.Assembly")).Count;
      Assert.NotEqual(0, raised);
      // One log line per raise; more would mean the manager was hooked twice.
      Assert.Equal(raised, attempts);

      // After Dispose the handler is gone, so the second missing name is never logged.
      manager.Dispose();
      Assert.Throws<FileNotFoundException>(() => Assembly.Load("No.Such.Assembly2, Version=1.0.0.0"));
      Assert.DoesNotContain(logger.Messages, x => x.Contains("No.Such.Assembly2"));
    }
  }
}
