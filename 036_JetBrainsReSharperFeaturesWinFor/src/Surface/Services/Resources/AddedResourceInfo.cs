using System.Drawing;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// The choice made in the resource editor: a local image, or a project resource (then Image is null and the
  /// resource holds the image).
  /// </summary>
  public class AddedResourceInfo
  {
    public AddedResourceInfo([CanBeNull] Image image, ProjectResource resource)
    {
      Image = image;
      Resource = resource;
    }

    [CanBeNull] public Image Image { get; }
    public ProjectResource Resource { get; }

    [CanBeNull] public Image ResultImage => Resource.IsEmpty ? Image : Resource.Image;
  }
}
