using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Resources;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// The images of one project resource file (.resx with a strongly typed class), read from disk on first use.
  /// Images added in the resource editor are kept here until the IDE adds them to the file.
  /// </summary>
  public class ProjectResourceFile
  {
    [CanBeNull] private Dictionary<string, Image> myImages;

    public ProjectResourceFile([NotNull] FileSystemPath path, [NotNull] string strongTypeName)
    {
      Path = path;
      StrongTypeName = strongTypeName;
    }

    [NotNull] public FileSystemPath Path { get; }
    [NotNull] public string StrongTypeName { get; }

    public ProjectResource? this[[NotNull] string id] =>
      Images.TryGetValue(id, out var image) ? new ProjectResource(image, id, StrongTypeName) : (ProjectResource?) null;

    [NotNull]
    public IEnumerable<string> GetAllFields() => Images.Keys.OrderBy(key => key).ToList();

    /// <summary>
    /// Adds the image under the given name, or under the name with the first free number appended.
    /// </summary>
    public ProjectResource AddResource([NotNull] string name, [NotNull] Image image)
    {
      var id = name;
      for (var i = 1; Images.ContainsKey(id); i++)
        id = name + i;
      Images[id] = image;
      return new ProjectResource(image, id, StrongTypeName);
    }

    [NotNull]
    private Dictionary<string, Image> Images => myImages ?? (myImages = ReadImages());

    /// <summary>
    /// File references in the .resx are relative to its folder.
    /// </summary>
    [NotNull]
    private Dictionary<string, Image> ReadImages()
    {
      var images = new Dictionary<string, Image>();
      if (!Path.ExistsFile)
        return images;
      using (var reader = new ResXResourceReader(Path.FullPath) { BasePath = Path.Directory.FullPath, UseResXDataNodes = true })
      {
        foreach (DictionaryEntry entry in reader)
        {
          if (((ResXDataNode) entry.Value).GetValue((ITypeResolutionService) null) is Image image)
            images[(string) entry.Key] = image;
        }
      }
      return images;
    }

    public override string ToString() => StrongTypeName;
  }
}
