// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings): binding a model to a local
// protocol (identified, then bound under the protocol for the lifetime).
using JetBrains.Lifetimes;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Rider.Model.Refactorings
{
  public static class LocalProtocolEx
  {
    public static void BindToLocalProtocol(this RdBindableBase model, Lifetime lifetime, LocalProtocolStub protocol)
    {
      model.Identify(protocol.Identities);
      model.Bind(lifetime, protocol, model.GetType().Name);
    }
  }
}
