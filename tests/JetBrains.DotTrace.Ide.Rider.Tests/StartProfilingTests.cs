/*
 * Checks how profile requests from the front end become started profiles. For each runtime and
 * project kind, the request becomes a configuration whose XML the fake host manager keeps, and the
 * tests read its Argument element and environment variables from that XML. Unity requests first
 * pass version checks and message boxes. One test sets the message box answers through the shared
 * MessageBox.Answer and resets it afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Features.Toolset;
using JetBrains.Rider.Model;
using JetBrains.Util;
using ProfilerFrontEnd;
using Xunit;

namespace JetBrains.DotTrace.Ide.Rider.Tests
{
  public class StartProfilingTests
  {
    /// <summary>
    /// The argument type follows runtime, kind and path. A .NET Core app given as a .dll uses
    /// CoreClrArgument, and one without .dll falls back to StandaloneArgument. Mono uses
    /// MonoArgument whatever the kind, Unity uses UnityArgument, and IIS Express parses the config
    /// path and site out of the arguments.
    /// </summary>
    [Theory]
    [InlineData(JetBrains.Rider.Model.Runtime.Net, RunnableProjectKind.DotNetCoreApplication, "/app/App.dll", "--x", "CoreClrArgument")]
    [InlineData(JetBrains.Rider.Model.Runtime.Net, RunnableProjectKind.DotNetCoreApplication, "/app/App", "--x", "StandaloneArgument")]
    [InlineData(JetBrains.Rider.Model.Runtime.Net, RunnableProjectKind.Console, "/app/App.exe", "--x", "StandaloneArgument")]
    [InlineData(JetBrains.Rider.Model.Runtime.Mono, RunnableProjectKind.DotNetCoreApplication, "/app/App.exe", "--x", "MonoArgument")]
    [InlineData(JetBrains.Rider.Model.Runtime.Unity, RunnableProjectKind.Console, "/app/Game", "--x", "UnityArgument")]
    [InlineData(JetBrains.Rider.Model.Runtime.Net, RunnableProjectKind.IisExpress, "/iis/iisexpress", "/config:\"/site/app.config\" /site:\"Web\"", "IISExpressArgument")]
    public void ProfileRequestStartsTheRuntimesArgumentWithTheRequestsEnvironment(JetBrains.Rider.Model.Runtime runtime, RunnableProjectKind kind,
      string path, string arguments, string argumentType) => Lifetime.Using(lifetime =>
    {
      // The shell is given a Mono runtime path, which only MonoArgument is expected to carry.
      var ide = new IdeShell(lifetime, "S", new MonoRuntime(FileSystemPath.Parse("/opt/mono/bin/mono")));
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, runtime);

      ide.Model.ProfileRequest.Fire(new DotTraceProfileRequest(path, arguments, "/work", true,
        new List<EnvironmentVariable> {new EnvironmentVariable("A", "1")}, new ProjectProperties(kind, "netstandard2.0", true, "http://localhost:5000")));

      // Exactly one profile must have started; its configuration is read as XML.
      var configuration = XElement.Parse(ide.HostManager.StartedProfiles.Single().ConfigurationXml);
      var argument = configuration.Element("Argument");
      Assert.Equal(argumentType, argument.Attribute("type").Value);
      Assert.Equal(path, argument.Element("FileName").Value);
      // Each environment variable of the request appears as a Key and Value pair under
      // CoreOptions, joined here into A=1.
      Assert.Equal("A=1", string.Join(",", configuration.Element("CoreOptions").Element("AdditionalEnvironmentVariables").Elements()
        .Select(e => e.Element("Key").Value + "=" + e.Element("Value").Value)));
      if (argumentType == "MonoArgument")
        Assert.Equal("/opt/mono/bin/mono", argument.Element("MonoRuntimePath").Value);
      if (argumentType == "IISExpressArgument")
      {
        // The config path loses its quotes, while the site argument keeps its own.
        Assert.Equal("/site/app.config", argument.Element("ConfigPath").Value);
        Assert.Equal("/site:\"Web\"", argument.Element("SiteArgument").Value);
      }
      if (argumentType == "CoreClrArgument")
        Assert.Equal("false", argument.Element("RunBrowser").Value); // a browser is run on Windows only
      // A successful start blocks further starts and records no failure.
      Assert.False(ide.Model.CanStartProfiling.Value);
      Assert.Empty(ide.Errors.Failures);
    });

    [Fact]
    public void IisExpressWithoutConfigurationKeepsTheConfiguredArgument() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      ide.Model.OsAndRuntime.Value = new OsAndRuntime(Os.Linux, JetBrains.Rider.Model.Runtime.Net);

      // The arguments carry no config path, yet the profile still starts.
      ide.Model.ProfileRequest.Fire(new DotTraceProfileRequest("/iis/iisexpress", "/site:Web", "/work", false, new List<EnvironmentVariable>(),
        new ProjectProperties(RunnableProjectKind.IisExpress, "net48", false, null)));

      var configuration = XElement.Parse(ide.HostManager.StartedProfiles.Single().ConfigurationXml);
      // No Argument element is written, so the configured argument stays in place.
      Assert.Null(configuration.Element("Argument"));
    });

    [Fact]
    public void UnityNeedsVersion2018Dot3OrLater() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      // MessageBox.Shown is shared, so only message boxes after this count belong to this test.
      var shown = MessageBox.Shown.Count;

      // 2018.2 is below the minimum: nothing starts, and exactly one message box names the
      // requirement.
      ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest("2018.2.1f1", null, "/opt/Unity", ""));
      Assert.Empty(ide.HostManager.StartedProfiles);
      Assert.Contains("Unity 2018.3 or later required", MessageBox.Shown.Skip(shown).Single());

      // 2018.3 passes, and the editor path becomes the argument's FileName.
      ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest("2018.3.0f2", null, "/opt/Unity", "-batchmode"));
      var argument = XElement.Parse(ide.HostManager.StartedProfiles.Single().ConfigurationXml).Element("Argument");
      Assert.Equal("UnityArgument", argument.Attribute("type").Value);
      Assert.Equal("/opt/Unity", argument.Element("FileName").Value);
    });

    [Fact]
    public void UnityVersionRulesAndEditorPaths() => Lifetime.Using(lifetime =>
    {
      var ide = new IdeShell(lifetime, "S");
      try
      {
        // An unknown version asks; no starts nothing.
        MessageBox.Answer = _ => false;
        ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest(null, null, "/opt/Unity", ""));
        Assert.Empty(ide.HostManager.StartedProfiles);

        // A version without a minor number is rejected with an error.
        Assert.Throws<System.ApplicationException>(() => ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest("2019", null, "/opt/Unity", "")));

        // A running editor must be closed first; its path is started by the next request.
        var running = Process.GetCurrentProcess();
        // The request names the current process's id as the editor process; that process is
        // running, so nothing starts and the user is told to close the editor.
        ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest("2019.1.0f1", running.Id, "/opt/Unity", ""));
        Assert.Empty(ide.HostManager.StartedProfiles);
        Assert.Contains("Close the Unity Editor", MessageBox.Shown.Last());
        // The next request, with no process id, starts the main module path of the process named
        // before rather than /opt/Unity.
        ide.Model.UnityProfileRequest.Fire(new DotTraceUnityProfileRequest("2019.1.0f1", null, "/opt/Unity", ""));
        var fileName = XElement.Parse(ide.HostManager.StartedProfiles.Single().ConfigurationXml).Element("Argument").Element("FileName").Value;
        Assert.Equal(FileSystemPath.Parse(running.MainModule.FileName).ToString(), fileName);
      }
      finally
      {
        // The answer is reset so later tests get the default message box behaviour.
        MessageBox.Answer = null;
      }
    });
  }
}
