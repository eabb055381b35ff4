using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.LiveTemplates.Surround
{
  /// <summary>
  /// Lets the user choose, in a dialog, the template that surrounds an editor's selection; null when cancelled.
  /// </summary>
  public interface ISurroundChooseTemplateByDialogProvider
  {
    Template ChooseTemplateByDialog(ITextControl textControl, List<ITemplateScopePoint> realScopePoints);
  }
}
