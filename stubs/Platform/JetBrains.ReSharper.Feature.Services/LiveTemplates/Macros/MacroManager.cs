// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros.MacroManager): the
// macros there are. Plain: those registered with it.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros
{
  public class MacroManager
  {
    public static MacroManager Instance { get; } = new MacroManager();

    public List<IMacroDefinition> Definitions { get; } = new List<IMacroDefinition>();
  }
}
