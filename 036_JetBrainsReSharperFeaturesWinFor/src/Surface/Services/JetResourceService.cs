using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Resources;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Resources;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  /// <summary>
  /// The form's own resources, one .resx text per culture, as the designer's serializers read and write them.
  /// </summary>
  public class JetResourceService : IResourceService
  {
    [NotNull] private readonly Dictionary<CultureInfo, ResourceFile> myResourceFiles;
    [NotNull] private readonly IViewableProperty<ExternalDesignerState> myDesignerState;

    public JetResourceService([NotNull] Dictionary<CultureInfo, ResourceFile> resourceFiles,
      [NotNull] IViewableProperty<ExternalDesignerState> designerState)
    {
      myResourceFiles = resourceFiles;
      myDesignerState = designerState;
    }

    /// <summary>
    /// Null for a culture the form has no resources for.
    /// </summary>
    public IResourceReader GetResourceReader(CultureInfo info)
    {
      return myResourceFiles.TryGetValue(info, out var file) ? file.GetReader() : null;
    }

    /// <summary>
    /// A culture without resources gets a new, empty file.
    /// </summary>
    public IResourceWriter GetResourceWriter(CultureInfo info)
    {
      if (!myResourceFiles.TryGetValue(info, out var file))
        myResourceFiles[info] = file = new ResourceFile(null, myDesignerState);
      return file.GetWriter();
    }

    /// <summary>
    /// The files the designer wrote, to be sent back with the code.
    /// </summary>
    [NotNull]
    public List<DesignerResourceFile> Flush()
    {
      return myResourceFiles.Where(pair => pair.Value.Modified)
        .Select(pair => new DesignerResourceFile(pair.Key.Name, pair.Value.FileText))
        .ToList();
    }
  }
}
