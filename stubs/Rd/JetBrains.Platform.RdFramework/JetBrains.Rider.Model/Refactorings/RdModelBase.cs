// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings): what the generated models have
// in common: members that are properties and signals, bound with the model. Their values stay inside the process (they
// are used over a LocalProtocolStub), so they have no serializers.
using System.Collections.Generic;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public abstract class RdModelBase : RdBindableBase
  {
    /// <summary>The older generated form: the model takes an id of the identities given, and so do its members.</summary>
    public override void Identify(IIdentities identities)
    {
      if (RdId.IsNil) Identify(identities, identities.Next(RdId.Nil));
    }

    protected RdProperty<T> Property<T>(string name, T value)
    {
      var property = new RdProperty<T>(null, null) {Value = value};
      BindableChildren.Add(new KeyValuePair<string, object>(name, property));
      return property;
    }

    protected RdVoidSignal Signal(string name)
    {
      var signal = new RdVoidSignal();
      BindableChildren.Add(new KeyValuePair<string, object>(name, signal));
      return signal;
    }
  }
}
