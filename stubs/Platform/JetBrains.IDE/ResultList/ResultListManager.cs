// Stand-in for the IDE's result lists (JetBrains.IDE.ResultList.ResultListManager): the result lists published for
// next/previous-result navigation, the last published one current. Plain: it keeps them.
using System.Collections.Generic;
using JetBrains.Application.ResultList;
using JetBrains.Lifetimes;

namespace JetBrains.IDE.ResultList
{
  public class ResultListManager
  {
    private readonly List<IResultListHandler> myHandlers = new List<IResultListHandler>();

    public IResultListHandler Current
    {
      get { lock (myHandlers) return myHandlers.Count == 0 ? null : myHandlers[myHandlers.Count - 1]; }
    }

    public void PublishResultList(LifetimeDefinition definition, IResultListHandler handler) => Publish(definition.Lifetime, handler);

    public void Publish(Lifetime lifetime, IResultListHandler handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myHandlers) myHandlers.Remove(handler); });
    }
  }
}
