// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.JavaScript.ILanguageJavaScriptZone): the zone of
// JavaScript support.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Psi.JavaScript
{
  public interface ILanguageJavaScriptZone : IZone
  {
  }
}
