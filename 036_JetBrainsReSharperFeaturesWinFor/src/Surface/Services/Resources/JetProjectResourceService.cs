using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Serialization;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// The project resource files of the designed project, and which component properties show one of their
  /// images. Images imported in the resource editor are reported to the IDE, which adds them to the project.
  /// </summary>
  public class JetProjectResourceService
  {
    [NotNull] private readonly FileSystemPath myProjectFolder;
    [NotNull] private readonly ISignal<ProjectResourceItem> myAddProjectResourceItem;
    [NotNull] private readonly List<ProjectResourceFile> myFiles;

    public JetProjectResourceService([NotNull] IEnumerable<ProjectResourceFileInfo> projectResources,
      [NotNull] string projectFolderPath, [NotNull] ISignal<ProjectResourceItem> addProjectResourceItem)
    {
      myProjectFolder = FileSystemPath.Parse(projectFolderPath);
      myAddProjectResourceItem = addProjectResourceItem;
      // A relative resource file path is relative to the project folder.
      myFiles = projectResources
        .Select(info => new ProjectResourceFile(info.Path.IsRelative ? myProjectFolder.Combine(info.Path.Path) : info.Path.ToFileSystemPath(), info.StrongTypeName))
        .ToList();
    }

    [NotNull]
    public IEnumerable<ProjectResourceFile> GetAllProjectResourceFiles() => myFiles;

    [CanBeNull]
    public ProjectResourceFile GetProjectResourceFile([CanBeNull] string strongTypeName)
    {
      return myFiles.FirstOrDefault(file => file.StrongTypeName == strongTypeName);
    }

    /// <summary>
    /// Asks the IDE to add the imported image file to the project resource file. Paths under the project folder
    /// travel relative to it.
    /// </summary>
    public void AddProjectResource([NotNull] CreatedProjectResource resource)
    {
      myAddProjectResourceItem.Fire(new ProjectResourceItem(ToFilePath(resource.File.Path), resource.ID,
        ToFilePath(FileSystemPath.Parse(resource.SourcePath)), resource.TypeName));
    }

    [NotNull]
    private FilePath ToFilePath([NotNull] FileSystemPath path)
    {
      return myProjectFolder.IsPrefixOf(path)
        ? new FilePath(path.FullPath.Substring(myProjectFolder.FullPath.Length).TrimStart(FileSystemPath.PathSeparatorChar), true)
        : path.ToFilePath();
    }

    /// <summary>
    /// The project resource shown by the component's property, as recorded by the serializers and the resource
    /// editor under the same dictionary key.
    /// </summary>
    public static ProjectResource? GetComponentResource([NotNull] IComponent component, [NotNull] string propertyName)
    {
      return component.Site.TryGetService<IDictionaryService>()?.GetValue(GetDictionaryKey(propertyName)) as ProjectResource?;
    }

    /// <summary>
    /// Records the project resource shown by the property; an empty resource removes the record, so the property
    /// is serialized as a local value again.
    /// </summary>
    public static void SetComponentResource([NotNull] IComponent component, [NotNull] string propertyName, ProjectResource resource)
    {
      var dictionaryService = component.Site.TryGetService<IDictionaryService>();
      dictionaryService?.SetValue(GetDictionaryKey(propertyName), resource.IsEmpty ? (object) null : resource);
    }

    [NotNull]
    private static string GetDictionaryKey([NotNull] string propertyName) =>
      JetProjectResourceComponentCodeDomSerializer.ProjectResourceDictionaryBaseId + propertyName;
  }
}
