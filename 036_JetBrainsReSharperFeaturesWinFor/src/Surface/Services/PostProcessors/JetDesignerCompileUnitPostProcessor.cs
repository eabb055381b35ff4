using System.CodeDom;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors
{
  /// <summary>
  /// Runs the code object processor over the whole unit in place and returns the same unit.
  /// </summary>
  public class JetDesignerCompileUnitPostProcessor : IJetDesignerUnitPostProcessor
  {
    [NotNull] private readonly CodeObjectProcessor myProcessor;

    public JetDesignerCompileUnitPostProcessor([NotNull] CodeObjectProcessor processor)
    {
      myProcessor = processor;
    }

    public CodeCompileUnit Process(CodeCompileUnit compileUnit)
    {
      myProcessor.Process(compileUnit);
      return compileUnit;
    }
  }
}
