// Stand-in for the IDE's live templates (a field the template builder put into a template made from a selection,
// JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder): its name and the changes of the text that make it.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder
{
  public class TemplateBuilderField
  {
    public TemplateBuilderField(string name, IEnumerable<TextChangeBase> changes)
    {
      Name = name;
      Changes = changes.ToList();
    }

    public string Name { get; }
    public IList<TextChangeBase> Changes { get; }

    public override string ToString() => Name;
  }
}
