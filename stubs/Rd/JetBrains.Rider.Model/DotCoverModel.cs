// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.DotCoverModel): an extension of
// the solution's model, bound on both ends of the protocol replacement. The back end publishes each coverage
// workspace in Workspaces under its id; the front end asks to start the Unity editor under coverage
// (UnityCoverageRequested).
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;

namespace JetBrains.Rider.Model
{
  public class DotCoverModel : RdExtBase
  {
    private readonly RdMap<string, RdDotCoverWorkspace> myWorkspaces =
      new RdMap<string, RdDotCoverWorkspace>(Serializers.ReadString, Serializers.WriteString, RdDotCoverWorkspace.Read, RdDotCoverWorkspace.Write);
    private readonly RdSignal<RdDotCoverUnityConfigurationParameters> myUnityCoverageRequested =
      new RdSignal<RdDotCoverUnityConfigurationParameters>(RdDotCoverUnityConfigurationParameters.Read, RdDotCoverUnityConfigurationParameters.Write);

    public DotCoverModel(Lifetime lifetime, IProtocol protocol, string name)
    {
      BindableChildren.Add(new KeyValuePair<string, object>("workspaces", myWorkspaces));
      BindableChildren.Add(new KeyValuePair<string, object>("unityCoverageRequested", myUnityCoverageRequested));
      BindTopLevel(lifetime, protocol, name);
    }

    public RdMap<string, RdDotCoverWorkspace> Workspaces => myWorkspaces;
    public ISignal<RdDotCoverUnityConfigurationParameters> UnityCoverageRequested => myUnityCoverageRequested;
  }
}
