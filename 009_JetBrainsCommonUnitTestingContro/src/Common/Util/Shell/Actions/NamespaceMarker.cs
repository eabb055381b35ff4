namespace JetBrains.Common.Util.Shell.Actions
{
  /// <summary>Files import this namespace but call none of its members, so it holds no type of its own.</summary>
  internal static class NamespaceMarker
  {
  }
}
