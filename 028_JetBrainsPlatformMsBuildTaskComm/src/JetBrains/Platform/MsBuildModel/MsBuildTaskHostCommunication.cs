/*
 * Declares the enumerations shared in this namespace: import location, build event type, console
 * color, logging level, message importance, output event type and verbosity level. No member sets
 * an explicit value, so each value is its position in the declaration, starting at zero. Inserting
 * or reordering members changes those numbers.
 */
namespace JetBrains.Platform.MsBuildModel
{
  public enum RdAddImportLocation
  {
    Top,
    Bottom
  }

  /// <summary>
  /// <p>Type of MsBuild event</p>
  /// </summary>
  public enum RdBuildEventType
  {
    None,
    Error,
    Warning,
    Message,
    Status,
    Console
  }

  public enum RdConsoleColor
  {
    None,
    Black,
    DarkBlue,
    DarkGreen,
    DarkCyan,
    DarkRed,
    DarkMagenta,
    DarkYellow,
    Gray,
    DarkGray,
    Blue,
    Green,
    Cyan,
    Red,
    Magenta,
    Yellow,
    White
  }

  /// <summary>
  /// <p>All the logger levels</p>
  /// </summary>
  public enum RdLoggingLevel
  {
    /// <summary>
    /// OFF is 0 and TRACE is 6, so a higher value means a more detailed level.
    /// </summary>
    OFF,
    FATAL,
    ERROR,
    WARN,
    INFO,
    VERBOSE,
    TRACE
  }

  public enum RdMessageImportance
  {
    None,
    High,
    Normal,
    Low
  }

  public enum RdOutputEventType
  {
    Error,
    Warning,
    Message
  }

  public enum RdVerbosityLevel
  {
    Quiet,
    Minimal,
    Normal,
    Detailed,
    Diagnostic
  }
}
