// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Context.TemplateAcceptanceContext): where a template is applied:
// the project folder. Plain: a data object.
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Context
{
  public class TemplateAcceptanceContext
  {
    public TemplateAcceptanceContext(IProjectFolder projectFolder)
    {
      ProjectFolder = projectFolder;
    }

    public IProjectFolder ProjectFolder { get; }
  }
}
