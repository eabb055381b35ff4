/*
 * Marks this namespace's zone as requiring the Razor language zone through IRequire.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Psi.Razor;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;

namespace JetBrains.ReSharper.LiveTemplates.UI.Razor
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ILanguageRazorZone>
  {
  }
}
