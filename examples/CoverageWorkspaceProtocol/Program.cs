// Both ends of the coverage workspace protocol (part 023) over a loopback socket. The Host end (the workspace
// host's side) binds the Host halves of the test-coverage status checker and the JSON report builder and answers
// with this example's handlers: a test's coverage data is up to date when it is in the example's list of tests run
// since the last change, and the report lists those tests. The Client end (the IDE's side) binds the Client halves
// under the same names, asks about the tests given on the command line (session/element), has the report built into
// the given file and prints what comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Core;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Util;
using Client = JetBrains.dotCover.Workspace.RdModel.Client;
using Host = JetBrains.dotCover.Workspace.RdModel.Host;

public static class Program
{
  private static readonly List<Host.RdUnitTestSessionTestId> TestsRunSinceLastChange = new List<Host.RdUnitTestSessionTestId>
  {
    new Host.RdUnitTestSessionTestId("session-1", "Calculator.Tests.AddTest"),
    new Host.RdUnitTestSessionTestId("session-1", "Calculator.Tests.SubtractTest"),
  };

  public static void Main(string[] args)
  {
    var report = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "coverage-report.json");
    var tests = args.Skip(1).DefaultIfEmpty("session-1/Calculator.Tests.AddTest").Select(arg => arg.Split('/'));
    using (var definition = Lifetime.Define())
    {
      var lifetime = definition.Lifetime;
      var hostScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("WorkspaceHost"));
      var server = new Server(lifetime, hostScheduler);
      var hostProtocol = new Protocol("WorkspaceHost", new Serializers(), new Identities(IdKind.Server), hostScheduler, server, lifetime);
      var clientScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("Ide"));
      var clientProtocol = new Protocol("Ide", new Serializers(), new Identities(IdKind.Client), clientScheduler, new JetBrains.Rd.Impl.SocketWire.Client(lifetime, clientScheduler, server.Port), lifetime);

      var hostChecker = Bind(new Host.RdTestCoverageDataStatusChecker(), lifetime, hostProtocol, "testCoverageDataStatusChecker");
      hostChecker.CoverageDataIsUpToDate.Set(testId => TestsRunSinceLastChange.Contains(testId));
      hostChecker.GetCoverageDataChangedSignalId.Set(_ => "coverageDataChanged:" + TestsRunSinceLastChange.Count);
      var hostReportBuilder = Bind(new Host.RdJsonReportBuilder(), lifetime, hostProtocol, "jsonReportBuilder");
      hostReportBuilder.BuildReport.Set(arg =>
      {
        File.WriteAllText(arg.FileName, "{\"progressId\": \"" + arg.ProgressId + "\", \"upToDateTests\": [" +
          string.Join(", ", TestsRunSinceLastChange.Select(test => "\"" + test.SessionId + "/" + test.ElementId + "\"")) + "]}\n");
        return Unit.Instance;
      });

      var checker = Bind(new Client.RdTestCoverageDataStatusChecker(), lifetime, clientProtocol, "testCoverageDataStatusChecker");
      var reportBuilder = Bind(new Client.RdJsonReportBuilder(), lifetime, clientProtocol, "jsonReportBuilder");
      foreach (var test in tests)
      {
        var testId = new Client.RdUnitTestSessionTestId(test[0], test.Length > 1 ? test[1] : "");
        Console.WriteLine("coverageDataIsUpToDate({0}) = {1}", testId, checker.CoverageDataIsUpToDate.Sync(testId));
      }
      Console.WriteLine("getCoverageDataChangedSignalId() = {0}", checker.GetCoverageDataChangedSignalId.Sync(Unit.Instance));
      var reportArg = new Client.RdReportBuilderArg(Path.GetFullPath(report), "jsonReport");
      reportBuilder.BuildReport.Sync(reportArg);
      Console.WriteLine("buildReport({0}) wrote:", reportArg);
      Console.Write(File.ReadAllText(reportArg.FileName));
    }
  }

  /// <summary>Binds a model under a name on one end; both ends derive the same ids from the name.</summary>
  private static T Bind<T>(T model, Lifetime lifetime, IProtocol protocol, string name) where T : IRdBindable
  {
    model.Identify(protocol.Identities, RdId.Root.Mix(name));
    model.Bind(lifetime, protocol, name);
    return model;
  }
}
