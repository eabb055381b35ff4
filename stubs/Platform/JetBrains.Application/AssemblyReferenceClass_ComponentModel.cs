// Stand-in for the IDE platform's component model (AssemblyReferenceClass_ComponentModel): the marker class that ties
// an assembly into the component model. It stood in JetBrains.Components before part 034, whose file imports only
// JetBrains.Application. Plain marker.
namespace JetBrains.Application
{
  public class AssemblyReferenceClass_ComponentModel
  {
  }
}
