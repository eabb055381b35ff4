// Stand-in for the IDE platform's zone markers (JetBrains.Application.BuildScript.Application.Zones): a zone
// marker class names the zones that its namespace requires. Plain markers.
using System;

namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IZone
  {
  }

  public interface IRequire<TZone> where TZone : IZone
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ZoneMarkerAttribute : Attribute
  {
    public ZoneMarkerAttribute()
    {
    }

    public ZoneMarkerAttribute(params Type[] zones)
    {
    }
  }

  [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
  public sealed class ZoneDefinitionAttribute : Attribute
  {
  }
}
