/*
 * Shell component supplying a fixed open-reason string that subclasses may override.
 */
using JetBrains.Application;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
  [ShellComponent]
  public class IdeOpenReason
  {
    public virtual string Reason
    {
      get { return "u"; }
    }
  }
}
