// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement.OccurrenceSection): a section of an occurrence browser:
// its title and the tree of its occurrences.
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement
{
  public class OccurrenceSection
  {
    public OccurrenceSection(string title, TreeModel model)
    {
      Title = title;
      Model = model;
    }

    public string Title { get; }
    public TreeModel Model { get; }
  }
}
