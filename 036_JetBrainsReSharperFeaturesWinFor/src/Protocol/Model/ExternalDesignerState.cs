namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// Where a designer is: loading its form, showing it, changed since the IDE last took the code, done sending
  /// the code the IDE asked for, or stopped by an error.
  /// </summary>
  public enum ExternalDesignerState
  {
    FATAL_ERROR,
    NORMAL,
    LOADING,
    NEED_RELOAD,
    Completed
  }

  /// <summary>
  /// How the IDE shows a designer error: in its usual place, at the caret, or only in the log for debugging.
  /// </summary>
  public enum ExceptionPresentation
  {
    Default,
    ErrorTopMostAtCaret,
    Debugger
  }
}
