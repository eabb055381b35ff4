// Stand-in for the IDE's option pages
// (JetBrains.ReSharper.Feature.Services.OptionPages.ICodeEditingOptionsPageImplZone): the zone of the code-editing
// option pages.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Feature.Services.OptionPages
{
  public interface ICodeEditingOptionsPageImplZone : IZone
  {
  }
}
