namespace JetBrains.ReSharper.LiveTemplates.FileTemplates
{
  /// <summary>The part's files import this namespace but use nothing from it, so it holds no type of its own.</summary>
  internal static class NamespaceMarker
  {
  }
}
