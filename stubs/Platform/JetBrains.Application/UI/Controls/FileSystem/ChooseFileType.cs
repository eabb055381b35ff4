// Stand-in for the IDE platform's file dialogs (JetBrains.Application.UI.Controls.FileSystem.ChooseFileType): the
// file types a dialog offers. Plain: it keeps what it is given.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Controls.FileSystem
{
  public class ChooseFileType
  {
    private ChooseFileType(IReadOnlyList<string> extensions, string description)
    {
      Extensions = extensions;
      Description = description;
    }

    public IReadOnlyList<string> Extensions { get; }
    public string Description { get; }

    public static ChooseFileType Add(string[] extensions, string description) => new ChooseFileType(extensions, description);
  }
}
