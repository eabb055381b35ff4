using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// An image file imported into a project resource file in the resource editor; the editor asks the IDE to add
  /// it to the project.
  /// </summary>
  public class CreatedProjectResource
  {
    public CreatedProjectResource([NotNull] string sourcePath, [NotNull] string id, [NotNull] ProjectResourceFile file,
      [NotNull] string typeName)
    {
      SourcePath = sourcePath;
      ID = id;
      File = file;
      TypeName = typeName;
    }

    [NotNull] public string SourcePath { get; }
    [NotNull] public string ID { get; }
    [NotNull] public ProjectResourceFile File { get; }
    [NotNull] public string TypeName { get; }
  }
}
