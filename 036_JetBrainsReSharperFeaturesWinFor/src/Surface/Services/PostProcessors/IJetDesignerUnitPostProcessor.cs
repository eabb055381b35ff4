using System.CodeDom;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors
{
  /// <summary>
  /// Prepares the compile unit written by the designer before it is sent back to the editor.
  /// </summary>
  public interface IJetDesignerUnitPostProcessor
  {
    [NotNull]
    CodeCompileUnit Process([NotNull] CodeCompileUnit compileUnit);
  }
}
