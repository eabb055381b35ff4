// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Razor.ILanguageRazorZone): the zone of Razor support.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Psi.Razor
{
  public interface ILanguageRazorZone : IZone
  {
  }
}
