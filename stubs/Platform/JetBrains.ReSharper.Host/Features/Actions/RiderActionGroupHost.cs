// Stand-in for the IDE back end's action bridge (JetBrains.ReSharper.Host.Features.Actions.RiderActionGroupHost): sends
// action groups to the front end, each with the transformer that describes its actions. Plain: the groups sent are
// kept, by id.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Host.Features.Actions
{
  public class RiderActionGroupHost
  {
    private readonly Dictionary<string, ActionModelTransformer> mySentGroups = new Dictionary<string, ActionModelTransformer>();

    public void SendGroupId(string groupId, ActionModelTransformer transformer)
    {
      lock (mySentGroups) mySentGroups[groupId] = transformer;
    }

    public IReadOnlyDictionary<string, ActionModelTransformer> SentGroups
    {
      get
      {
        lock (mySentGroups) return new Dictionary<string, ActionModelTransformer>(mySentGroups);
      }
    }
  }
}
