// Stand-in for the IDE platform's tooltips
// (JetBrains.UI.SrcView.Tooltips.ExportFindTooltipElementsAtCursorAttruibuteAttribute, the host's spelling): registers
// a finder of tooltip elements with its priority. Plain marker.
using System;

namespace JetBrains.UI.SrcView.Tooltips
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExportFindTooltipElementsAtCursorAttruibuteAttribute : Attribute
  {
    public double Priority { get; set; }
  }
}
