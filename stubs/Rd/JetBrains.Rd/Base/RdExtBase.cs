// Stand-in for the maker's protocol library (RdExtBase): the root of a model that lists its members in
// BindableChildren; both sides derive the members' ids from the root's name, so no id travels. IsBoundProperty says
// whether the root is bound now.
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Base
#else
namespace JetBrains.Rd.Base
#endif
{
  public abstract class RdExtBase : RdBindableBase
  {
    public IViewableProperty<bool> IsBoundProperty { get; } = new ViewableProperty<bool>(false);

    public override void Bind(Lifetime lifetime, IRdDynamic parent, string name)
    {
      base.Bind(lifetime, parent, name);
      IsBoundProperty.Value = true;
      lifetime.OnTermination(() => IsBoundProperty.Value = false);
    }

    protected void BindTopLevel(Lifetime lifetime, IProtocol protocol, string name)
    {
      Identify(protocol.Identities, RdId.Root.Mix(name));
      Bind(lifetime, protocol, name);
    }
  }
}
