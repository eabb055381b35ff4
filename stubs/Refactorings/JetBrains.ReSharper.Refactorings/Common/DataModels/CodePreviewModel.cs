// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.DataModels.CodePreviewModel): the
// text of a code preview, its file type, and the end of the refactoring session it belongs to. Plain: it keeps them.
using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Refactorings.Common.DataModels
{
  public class CodePreviewModel
  {
    public CodePreviewModel(Lifetime lifetime, ProjectFileType projectFileType, string text)
    {
      ProjectFileType = projectFileType;
      Text = new Property<string>(lifetime, "CodePreviewModel.Text", text);
    }

    public ProjectFileType ProjectFileType { get; }
    public IProperty<string> Text { get; }

    /// <summary>Raised when the refactoring session ends.</summary>
    public event Action OnSessionFinished;
  }
}
