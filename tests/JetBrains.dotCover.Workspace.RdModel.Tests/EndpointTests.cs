/*
 * Checks the RD models between the IDE and the workspace host by binding each model on both ends
 * of a real socket connection and calling it from the IDE side. Ends opens a server protocol and a
 * client protocol that connects to the server's port, each on its own background dispatcher, all
 * under one lifetime that Dispose ends. A model is bound under its type name, so an IDE-side and a
 * host-side model with the same type name are paired. The host end installs handlers with Set, and
 * the IDE end calls them with Sync, which waits for the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;
using Xunit;
using Client = JetBrains.dotCover.Workspace.RdModel.Client;
using Host = JetBrains.dotCover.Workspace.RdModel.Host;

namespace JetBrains.dotCover.Workspace.RdModel.Tests
{
  /// <summary>The IDE's end and the workspace host's end of the protocol, connected over a loopback socket; a model
  /// is bound on an end under a name, as the root model binds its members.</summary>
  public sealed class Ends : IDisposable
  {
    /// <summary>
    /// Terminating this lifetime stops the server, the client, both dispatchers and every bound
    /// model together.
    /// </summary>
    private readonly LifetimeDefinition myDefinition = Lifetime.Define();
    private readonly IProtocol myIde;
    private readonly IProtocol myHost;

    public Ends()
    {
      var lifetime = myDefinition.Lifetime;
      var hostScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("WorkspaceHost"));
      // The server listens on a port it picks itself, and the IDE's client is given server.Port.
      var server = new Server(lifetime, hostScheduler);
      // The host makes ids as the server and the IDE as the client, so ids created on the two ends
      // are kept apart.
      myHost = new Protocol("WorkspaceHost", new Serializers(), new Identities(IdKind.Server), hostScheduler, server, lifetime);
      var ideScheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("Ide"));
      myIde = new Protocol("Ide", new Serializers(), new Identities(IdKind.Client), ideScheduler, new JetBrains.Rd.Impl.SocketWire.Client(lifetime, ideScheduler, server.Port), lifetime);
    }

    public T Ide<T>(T model) where T : IRdBindable => Bind(model, myIde);
    public T Host<T>(T model) where T : IRdBindable => Bind(model, myHost);

    /// <summary>
    /// The id is mixed from the root id and the type name, and the same name is used for binding. A
    /// model bound on the other end with the same type name therefore gets the same id and is
    /// paired with it.
    /// </summary>
    private T Bind<T>(T model, IProtocol protocol) where T : IRdBindable
    {
      var name = typeof(T).Name;
      model.Identify(protocol.Identities, RdId.Root.Mix(name));
      model.Bind(myDefinition.Lifetime, protocol, name);
      return model;
    }

    public void Dispose() => myDefinition.Terminate();
  }

  public class EndpointTests : IDisposable
  {
    private readonly Ends myEnds = new Ends();

    public void Dispose() => myEnds.Dispose();

    [Fact]
    public void TheHostTellsWhetherATestsCoverageDataIsUpToDate()
    {
      // The host answers true only for test Tests.Add of session "session"; Tests.Divide takes the
      // false path.
      var host = myEnds.Host(new Host.RdTestCoverageDataStatusChecker());
      host.CoverageDataIsUpToDate.Set(testId => testId.Equals(new Host.RdUnitTestSessionTestId("session", "Tests.Add")));
      host.GetCoverageDataChangedSignalId.Set(_ => "coverageDataChanged");
      var ide = myEnds.Ide(new Client.RdTestCoverageDataStatusChecker());

      Assert.True(ide.CoverageDataIsUpToDate.Sync(new Client.RdUnitTestSessionTestId("session", "Tests.Add")));
      Assert.False(ide.CoverageDataIsUpToDate.Sync(new Client.RdUnitTestSessionTestId("session", "Tests.Divide")));
      Assert.Equal("coverageDataChanged", ide.GetCoverageDataChangedSignalId.Sync(Unit.Instance));
    }

    [Fact]
    public void EachReportBuilderHandsItsArgumentToTheHost()
    {
      var received = new List<string>();
      // Each handler records the argument's text. The lock guards the list because handlers run on
      // the host's dispatcher thread.
      myEnds.Host(new Host.RdHtmlReportBuilder()).BuildReport.Set(arg => Receive(received, arg));
      myEnds.Host(new Host.RdJsonReportBuilder()).BuildReport.Set(arg => Receive(received, arg));
      myEnds.Host(new Host.RdUncoveredLinesReportBuilder()).BuildReport.Set(arg => Receive(received, arg));
      // The CI-server report builder has only its IDE side here; the host's end answers through the same call.
      ((IRdEndpoint<Client.RdReportBuilderArg, Unit>) myEnds.Host(new Client.RdTeamCityReportBuilder()).BuildReport).Set(arg => Receive(received, arg));

      var sent = new List<object>
      {
        new Client.RdHtmlReportBuilderArg("/reports/index.html", true, new Client.RdWebProxySettings("http://localhost:3128", "user", null), "html"),
        new Client.RdReportBuilderArg("/reports/report.json", "json"),
        new Client.RdUncoveredLinesReportBuilderArg("/reports/uncovered.txt", "/sources", "uncovered"),
        new Client.RdReportBuilderArg("/reports/teamcity.txt", "teamcity"),
      };
      // The calls are made with Sync, one after another, so received follows the order of sent.
      myEnds.Ide(new Client.RdHtmlReportBuilder()).BuildReport.Sync((Client.RdHtmlReportBuilderArg) sent[0]);
      myEnds.Ide(new Client.RdJsonReportBuilder()).BuildReport.Sync((Client.RdReportBuilderArg) sent[1]);
      myEnds.Ide(new Client.RdUncoveredLinesReportBuilder()).BuildReport.Sync((Client.RdUncoveredLinesReportBuilderArg) sent[2]);
      myEnds.Ide(new Client.RdTeamCityReportBuilder()).BuildReport.Sync((Client.RdReportBuilderArg) sent[3]);

      Assert.Equal(sent.Select(arg => arg.ToString()), received);
    }

    private static Unit Receive(List<string> received, object arg)
    {
      lock (received) received.Add(arg.ToString());
      return Unit.Instance;
    }

    [Fact]
    public void CoverageDetailsOfANodeAndItsChildrenComeFromTheHost()
    {
      // The coverage details provider has only its IDE side here; the host's end answers through the same calls.
      var details = new Dictionary<int, Client.RdCoverageDetails> {[0] = new Client.RdCoverageDetails(30, 40, 75), [1] = new Client.RdCoverageDetails(10, 20, 50), [2] = new Client.RdCoverageDetails(20, 20, 100)};
      var host = myEnds.Host(new Client.RdCoverageDetailsProvider());
      ((IRdEndpoint<Unit, Client.RdCoverageDetails>) host.GetRootDetails).Set(_ => details[0]);
      ((IRdEndpoint<int, List<Client.RdCoverageDetails>>) host.GetChildDetails).Set(nodeId => details.Where(pair => pair.Key > nodeId).Select(pair => pair.Value).ToList());
      ((IRdEndpoint<int, Client.RdCoverageDetails>) host.GetNodeDetails).Set(nodeId => details[nodeId]);
      ((IRdEndpoint<Unit, string>) host.GetDetailsChangedSignalId).Set(_ => "detailsChanged");
      var ide = myEnds.Ide(new Client.RdCoverageDetailsProvider());

      Assert.Equal(details[0], ide.GetRootDetails.Sync(Unit.Instance));
      Assert.Equal(new[] {details[1], details[2]}, ide.GetChildDetails.Sync(0));
      Assert.Equal(details[2], ide.GetNodeDetails.Sync(2));
      Assert.Equal("detailsChanged", ide.GetDetailsChangedSignalId.Sync(Unit.Instance));
    }

    [Fact]
    public void SourceCodeMapsToTheHostsCoverageNodeOrToNone()
    {
      // Gives 42 only for type Calculator with a single nested function at index 1. With no nested
      // path, ?. yields null, the comparison is false, and the answer is null.
      myEnds.Host(new Host.RdSourceCodeToCoverageTreeMapper()).TryFindCoverageNode.Set(info =>
        info.FullyQualifiedTypeName == "Calculator" && info.NestedFunctionsPath?.Single().Index == 1 ? 42 : (int?) null);
      var ide = myEnds.Ide(new Client.RdSourceCodeToCoverageTreeMapper());

      var lambda = new List<Client.RdNestedFunctionInfo> {new Client.RdNestedFunctionInfo(null, "int (int)", 1)};
      Assert.Equal(42, ide.TryFindCoverageNode.Sync(new Client.RdSourceCodeInfo("Calculator.dll", null, "Calculator", "Add", "int (int, int)", null, lambda)));
      Assert.Null(ide.TryFindCoverageNode.Sync(new Client.RdSourceCodeInfo("Calculator.dll", null, "Calculator", "Add", "int (int, int)", null, null)));
    }

    [Fact]
    public void TheFunctionExplorerFiltersTheHostsFunctions()
    {
      var functions = new[] {new Host.RdFunctionInfo(1, 0x06000001, "Add"), new Host.RdFunctionInfo(1, 0x06000002, "AddAll"), new Host.RdFunctionInfo(2, 0x06000001, "Addition")};
      var host = myEnds.Host(new Host.RdFunctionInfoExplorerModel());
      // Keeps names that start with the filter text, limited to the metadata index when one is
      // given, then at most MaxCount. Add, index 1, max 10 gives Add and AddAll; Add, no index,
      // max 1 gives a single function.
      host.FilterFunctions.Set(arg => functions.Where(function => function.Name.StartsWith(arg.Filter) && (arg.MetadataIndex == null || function.MetadataIndex == arg.MetadataIndex)).Take(arg.MaxCount).ToArray());
      host.GetExtendedFunctionInfo.Set(function => new Host.RdExtendedFunctionInfo("Calculator." + function.Name,
        new List<Host.RdFunctionRangeData> {new Host.RdFunctionRangeData("/sources/Calculator.cs", new Host.RdPdbRange(10, 5, 12, 6))}));
      host.GetAssembliesData.Set(_ => new[] {new Host.RdAssemblyData(1, "Calculator"), new Host.RdAssemblyData(2, "Calculator.Extra")});
      host.GetTotalMethodsCount.Set(_ => functions.Length);
      host.GetSnapshotPath.Set(_ => "/snapshots/snapshot.utdcvr");
      var ide = myEnds.Ide(new Client.RdFunctionInfoExplorerModel());

      var found = ide.FilterFunctions.Sync(new Client.FilterFunctionsArg("Add", 1, 10));
      Assert.Equal(new[] {"Add", "AddAll"}, found.Select(function => function.Name));
      Assert.Single(ide.FilterFunctions.Sync(new Client.FilterFunctionsArg("Add", null, 1)));
      // The function found on the IDE side is sent back to the host as the argument.
      var extended = ide.GetExtendedFunctionInfo.Sync(found[1]);
      Assert.Equal("Calculator.AddAll", extended.FullName);
      Assert.Equal(new Client.RdPdbRange(10, 5, 12, 6), extended.Ranges.Single().Range);
      Assert.Equal(new[] {"Calculator", "Calculator.Extra"}, ide.GetAssembliesData.Sync(Unit.Instance).Select(assembly => assembly.PresentableName));
      Assert.Equal(3, ide.GetTotalMethodsCount.Sync(Unit.Instance));
      Assert.Equal("/snapshots/snapshot.utdcvr", ide.GetSnapshotPath.Sync(Unit.Instance));
    }

    [Fact]
    public void HidingAutoPropertiesIsSetOnTheHost()
    {
      // The auto-properties filter configurator has only its IDE side here; the host's end answers through the same calls.
      var hidden = false;
      // The setter's handler stores the flag and the query reports it, so the query after
      // SetHideAutoProperties(true) sees the change.
      var host = myEnds.Host(new Client.RdAutoPropertiesFilterConfigurator());
      ((IRdEndpoint<bool, Unit>) host.SetHideAutoProperties).Set(hide =>
      {
        hidden = hide;
        return Unit.Instance;
      });
      ((IRdEndpoint<Unit, bool>) host.HasCurrentlyExcludedNodes).Set(_ => hidden);
      var ide = myEnds.Ide(new Client.RdAutoPropertiesFilterConfigurator());

      Assert.False(ide.HasCurrentlyExcludedNodes.Sync(Unit.Instance));
      ide.SetHideAutoProperties.Sync(true);
      Assert.True(ide.HasCurrentlyExcludedNodes.Sync(Unit.Instance));
    }
  }
}
