/*
 * Maps a Razor path to a full file path, or to null when none is found.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Win32.RazorPathResolution
{
  public interface IRazorFilePathResolver
  {
    [CanBeNull]
    string ResolveFileFullPath([NotNull] string path);
  }
}
