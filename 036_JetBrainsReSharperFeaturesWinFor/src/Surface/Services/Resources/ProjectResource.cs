using System.Drawing;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources
{
  /// <summary>
  /// An image of a project-wide resource file, named by the strongly typed resource class and the member that
  /// returns it, e.g. Demo.Properties.Resources.Logo.
  /// </summary>
  public readonly struct ProjectResource
  {
    public static readonly ProjectResource Empty = new ProjectResource(null, null, null);

    public ProjectResource([CanBeNull] Image image, [CanBeNull] string id, [CanBeNull] string strongTypeName)
    {
      Image = image;
      ID = id;
      StrongTypeName = strongTypeName;
    }

    [CanBeNull] public Image Image { get; }
    [CanBeNull] public string ID { get; }
    [CanBeNull] public string StrongTypeName { get; }

    public bool IsEmpty => ID == null;

    public override string ToString() => IsEmpty ? "(none)" : StrongTypeName + "." + ID;
  }
}
