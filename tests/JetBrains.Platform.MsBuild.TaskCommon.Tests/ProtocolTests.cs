using System.Collections.Generic;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;
using Xunit;

namespace JetBrains.Platform.MsBuild.TaskCommon.Tests
{
  public class ProtocolTests
  {
    private class Model : RdExtBase
    {
      public readonly RdProperty<string> Name = new RdProperty<string>(Serializers.ReadString, Serializers.WriteString);
      public readonly RdCall<int, string> Ask = new RdCall<int, string>(Serializers.ReadInt, Serializers.WriteInt, Serializers.ReadString, Serializers.WriteString);

      public Model(Lifetime lifetime, IProtocol protocol)
      {
        BindableChildren.Add(new KeyValuePair<string, object>("name", Name));
        BindableChildren.Add(new KeyValuePair<string, object>("ask", Ask));
        BindTopLevel(lifetime, protocol, "Model");
      }
    }

    [Fact]
    public void TwoEndsCarryACallAndAPropertyOverASocket()
    {
      using (var definition = new LifetimeDefinition())
      {
        var lifetime = definition.Lifetime;
        var logger = Logger.GetLogger("Test");
        var serverScheduler = new SimpleBackgroundThreadDispatcher(lifetime, logger);
        var server = new Server(lifetime, serverScheduler);
        var serverModel = new Model(lifetime, new Protocol("Server", new Serializers(), new Identities(IdKind.Server), serverScheduler, server, lifetime));
        var clientScheduler = new SimpleBackgroundThreadDispatcher(lifetime, logger);
        var clientModel = new Model(lifetime, new Protocol("Client", new Serializers(), new Identities(IdKind.Client), clientScheduler,
          new Client(lifetime, clientScheduler, server.Port), lifetime));

        serverModel.Ask.Set(i => new string('x', i) + serverModel.Name.Value);
        clientModel.Name.Value = "!";
        Assert.Equal("xxx!", clientModel.Ask.Sync(3));
        Assert.IsType<RdFault>(Assert.Throws<RdFault>(() => clientModel.Ask.Sync(-1)));
      }
    }
  }
}
