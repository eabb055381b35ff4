/*
 * Registers an empty shell component so that IIdeIndicator can be resolved.
 */
using JetBrains.Application;
using JetBrains.Common.Util.Shell.ViewerHelpers;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
  [ShellComponent]
  public class IdeIndicator : IIdeIndicator
  {
    public IdeIndicator()
    {
    }
  }
}
