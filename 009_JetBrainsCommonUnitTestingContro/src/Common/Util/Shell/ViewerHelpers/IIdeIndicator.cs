namespace JetBrains.Common.Util.Shell.ViewerHelpers
{
  /// <summary>
  /// A shell component present only where the viewers run inside the IDE, not standalone.
  /// </summary>
  public interface IIdeIndicator
  {
  }
}
