/*
 * Exercises Autofac composition of debugger components that are found by attribute in marked
 * assemblies. BuildContainer gathers the marked assemblies, starting from this test assembly, and
 * registers global components in the root container. BeginSession opens a child lifetime scope for
 * each session. That scope registers the session components of one debugger type plus the session
 * object. The sample types are the subjects: one per-session component for the test debugger type,
 * one for another type, and one global.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Autofac;
using Debugger.Common.PathResolution;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Autofac.AssembliesProviders;
using Mono.Debugging.BindingRedirects;
using Mono.Debugging.Client;
using Xunit;

namespace Mono.Debugging.Tests
{
  public interface IGreeter
  {
    string Greet();
  }

  /// <summary>
  /// Built for TestDebuggerType sessions only; its logger and session come through the constructor,
  /// Cache is set as a property, and the Initialize call is recorded.
  /// </summary>
  [DebuggerSessionComponent(typeof(TestDebuggerType))]
  public class TestGreeter : IGreeter, IInitializable
  {
    public TestGreeter(ILogger logger, TestSession session)
    {
      Logger = logger;
      Session = session;
    }

    public ILogger Logger { get; }
    public TestSession Session { get; }
    [Injected] public IFileExistenceCache Cache { get; set; }
    public bool Initialized { get; private set; }
    public void Initialize() => Initialized = true;
    /// <summary>
    /// The logger's category is expected to be this type's full name, which Greet exposes.
    /// </summary>
    public string Greet() => "hello from " + Logger.Category;
  }

  [DebuggerSessionComponent(typeof(OtherDebuggerType))]
  public class OtherDebuggerOnly
  {
  }

  [DebuggerGlobalComponent]
  public class GlobalCounter
  {
  }

  /// <summary>Components composed per session from the assemblies marked as debugger assemblies.</summary>
  public class CompositionTests
  {
    private static (IContainer container, Assembly[] assemblies) BuildContainer()
    {
      // The cached provider wraps the marked one, whose search starts from this test assembly.
      var assemblies = new CachedAssembliesProvider(new MarkedAssembliesProvider(typeof(CompositionTests).Assembly, Logger.GetLogger("test"))).GetAssemblies();
      var builder = new ContainerBuilder();
      builder.RegisterModule(JetLoggingModule.Instance);
      builder.RegisterModule(new JetLifetimeModule());
      builder.RegisterModule(new GlobalComponentsModule(assemblies));
      // The assemblies are returned too, since each session scope needs them to find its own
      // components.
      return (builder.Build(), assemblies);
    }

    private static ILifetimeScope BeginSession(IContainer container, Assembly[] assemblies, DebuggerType type, TestSession session) =>
      container.BeginLifetimeScope(b =>
      {
        b.RegisterModule(JetLoggingModule.Instance);
        b.RegisterModule(new SessionComponentsModule(type, assemblies));
        // The session is registered as its own type and as all its interfaces, so TestGreeter can
        // ask for TestSession directly.
        b.RegisterInstance(session).AsSelf().AsImplementedInterfaces();
      });

    [Fact]
    public void MarkedAssembliesAreFoundFromTheRoot()
    {
      var (container, assemblies) = BuildContainer();
      using (container)
      {
        var names = assemblies.Select(x => x.GetName().Name).ToList();
        // Marked assemblies are included; referenced libraries such as Autofac are not.
        Assert.Contains("Mono.Debugging.Tests", names);
        Assert.Contains("Mono.Debugging", names);
        Assert.DoesNotContain("Autofac", names);
        Assert.DoesNotContain("Debugger.Common", names);
      }
    }

    [Fact]
    public void SessionComponentsAreComposedPerSession()
    {
      var (container, assemblies) = BuildContainer();
      using (container)
      using (var first = BeginSession(container, assemblies, TestDebuggerType.Instance, new TestSession()))
      using (var second = BeginSession(container, assemblies, TestDebuggerType.Instance, new TestSession()))
      {
        var greeter = (TestGreeter) first.Resolve<IGreeter>();
        // Within one scope, the interface and the concrete type yield the same instance; another
        // scope gets its own.
        Assert.Same(greeter, first.Resolve<TestGreeter>());
        Assert.NotSame(greeter, second.Resolve<IGreeter>());
        // Initialized and Cache show that the container ran Initialize and set the Injected
        // property.
        Assert.True(greeter.Initialized);
        Assert.NotNull(greeter.Cache);
        Assert.Equal("hello from " + typeof(TestGreeter).FullName, greeter.Greet());
        // A global component is a single instance in the root container.
        Assert.Same(container.Resolve<GlobalCounter>(), container.Resolve<GlobalCounter>());

        // The core's own components come from its marked assembly.
        Assert.Contains(first.Resolve<IEnumerable<ISymbolToUserPathResolver>>(), x => x is HeuristicPathResolver);
        Assert.Contains(first.Resolve<IEnumerable<IBindingRedirectResolver>>(), x => x is DefaultBindingRedirectResolver);
      }
    }

    [Fact]
    public void ComponentsOfAnotherDebuggerTypeAreLeftOut()
    {
      var (container, assemblies) = BuildContainer();
      using (container)
      using (var session = BeginSession(container, assemblies, TestDebuggerType.Instance, new TestSession()))
      using (var other = BeginSession(container, assemblies, OtherDebuggerType.Instance, new TestSession()))
      {
        // Each scope registers only the components of its own debugger type.
        Assert.False(session.IsRegistered<OtherDebuggerOnly>());
        Assert.True(other.IsRegistered<OtherDebuggerOnly>());
        Assert.False(other.IsRegistered<IGreeter>());
        // Components marked for any debugger are in both.
        Assert.True(other.IsRegistered<IFileExistenceCache>());
      }
    }
  }
}
