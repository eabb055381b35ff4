// Stand-in for the IDE platform's zone of PSI feature implementations (JetBrains.ReSharper.Resources.Shell). Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Resources.Shell
{
  [ZoneDefinition]
  public interface PsiFeaturesImplZone : IZone
  {
  }
}
