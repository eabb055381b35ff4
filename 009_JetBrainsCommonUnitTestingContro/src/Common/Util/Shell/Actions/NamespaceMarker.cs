namespace JetBrains.Common.Util.Shell.Actions
{
  /// <summary>The shell's action helpers; files import this namespace and use the data rules of the host's data context.</summary>
  internal static class NamespaceMarker
  {
  }
}
