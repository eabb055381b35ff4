// Stand-in for the IDE back end's protocol binding (JetBrains.Platform.RdFramework.Util.RdFreeThreadedBinder): keeps a
// back-end property and a property of the front end's model equal, both ways, for the lifetime, whatever thread
// changes either. Plain: the model's property takes the back end's value first.
using JetBrains.Application.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Platform.RdFramework.Util
{
  public class RdFreeThreadedBinder
  {
    private readonly Lifetime myLifetime;

    public RdFreeThreadedBinder(Lifetime lifetime, IShellLocks shellLocks, string id)
    {
      myLifetime = lifetime;
      Id = id;
    }

    public string Id { get; }

    public void Bind<T>(IProperty<T> property, IViewableProperty<T> modelProperty, string id)
    {
      modelProperty.Value = property.Value;
      property.Change.Advise(myLifetime, args => modelProperty.Value = args.New);
      modelProperty.Change.Advise(myLifetime, value => property.Value = value);
    }
  }
}
