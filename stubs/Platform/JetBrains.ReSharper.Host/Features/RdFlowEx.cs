// Stand-in for the IDE back end's bridge from its properties to the front end's protocol model
// (JetBrains.ReSharper.Host.Features FlowIntoRd): a property's value, now and on each change, is set on the
// model's property.
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Host.Features
{
  public static class RdFlowEx
  {
    public static void FlowIntoRd<T>(this IProperty<T> source, Lifetime lifetime, IViewableProperty<T> target) =>
      source.Advise(lifetime, value => target.Value = value);
  }
}
