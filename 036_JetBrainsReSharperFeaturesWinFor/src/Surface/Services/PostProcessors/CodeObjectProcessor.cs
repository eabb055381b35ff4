using System;
using System.CodeDom;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors
{
  /// <summary>
  /// Walks a CodeDom tree and runs every added processor, in the order they were added, on each code object
  /// reached.
  /// </summary>
  public class CodeObjectProcessor : WinFormsCodeDomVisitorBase<object>
  {
    [NotNull] private readonly List<Action<CodeObject>> myProcessors = new List<Action<CodeObject>>();

    public void AddProcessor([NotNull] Action<CodeObject> processor)
    {
      myProcessors.Add(processor);
    }

    public override void VisitCodeObject(CodeObject codeObject, object context)
    {
      foreach (var processor in myProcessors)
        processor(codeObject);
    }

    public void Process([NotNull] CodeCompileUnit compileUnit)
    {
      VisitCodeCompileUnit(compileUnit, null);
    }
  }
}
