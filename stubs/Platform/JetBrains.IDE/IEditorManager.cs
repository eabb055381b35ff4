// Stand-in for the IDE (JetBrains.IDE.IEditorManager): the editors open on project files; null where a file has none.
using JetBrains.ProjectModel;
using JetBrains.TextControl;

namespace JetBrains.IDE
{
  public interface IEditorManager
  {
    ITextControl TryGetTextControl(IProjectFile projectFile);
  }
}
